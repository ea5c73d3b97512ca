/*
 * Keeps one settings object of a chosen type in an XML file; a second form also exposes a list
 * inside that object as keyed records. Open makes sure the folder exists, then deserializes the
 * file if it is present or creates it if not. When nothing was loaded, Open builds a default
 * instance and saves it. Callers change the object in memory through DriverProperties or the
 * record methods and persist it with Save, which rewrites the whole file. Apart from Open,
 * GetRecord is the only member that saves by itself. Save needs the file name that Open stores.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

namespace TELNOVO.PaymentTransactionEngine
{
    /// <summary>
    /// The structure type needs a public parameterless constructor, because both XmlSerializer and
    /// Activator.CreateInstance build it that way.
    /// </summary>
    public class DriverSettings<DriverStructureDataType> 
    {
        String _driverDataFileName;
        DriverStructureDataType _driverDataObject;

        public DriverSettings()
        {
        }

        /// <summary>
        /// Returns true or throws a PTxCoreException. The folder, file and default-object stages
        /// each report their own operator message.
        /// </summary>
        public Boolean Open(String fileName)
        {
            _driverDataFileName = fileName;

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_driverDataFileName))) 
                        Directory.CreateDirectory(Path.GetDirectoryName(_driverDataFileName));
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FOLDER_ERROR) + ": "  + e.Message, e.GetType().Name);
            }

            try
            {
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    // Opening and closing a FileStream first makes a locked or inaccessible file
                    // fail here, inside the file-error handler, before any deserialization.
                    FileStream fs = new FileStream(_driverDataFileName, System.IO.FileMode.Open);
                    fs.Close();
                    XmlSerializer serializer = new XmlSerializer(typeof(DriverStructureDataType));
                    using (TextReader reader = new StreamReader(_driverDataFileName))
                    {
                        // A file that exists but is empty or is not valid XML for the type makes
                        // Deserialize throw, which sends it to the handler below.
                        _driverDataObject = (DriverStructureDataType)serializer.Deserialize(reader);
                    }
                }
                else
                {
                    // The new empty file is not read. The object stays null, which triggers the
                    // default instance and Save below.
                    FileStream fs = System.IO.File.Create(_driverDataFileName);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                //Move any invalid files to a unique Settings.error filename (if it exists already, delete it first!)...
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    // The bad file is renamed to its name plus .error, for example settings.xml to
                    // settings.xml.error, replacing any older one. The next Open then finds no
                    // file and starts from defaults.
                    String errorFileName = _driverDataFileName + ".error";
                    if (System.IO.File.Exists(errorFileName)) System.IO.File.Delete(errorFileName);
                    System.IO.File.Move(_driverDataFileName, errorFileName);
                }
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_ERROR) + "("  + fileName + "): " + e.Message, e.GetType().Name);
            }

            try
            {
                if (_driverDataObject == null)
                {
                    // The default instance is written at once. A Save failure here is rewrapped
                    // with the object-error message.
                    _driverDataObject = (DriverStructureDataType)Activator.CreateInstance(typeof(DriverStructureDataType));
                    Save();
                }

                return true;
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_OBJECT_ERROR) + ": "  + e.Message, e.GetType().Name);
            }
        }


        /// <summary>
        /// Returns the live object, so changes made through it stay in memory until Save is called.
        /// </summary>
        public DriverStructureDataType DriverProperties
        {
            get
            {
                return _driverDataObject;
            }
            set
            {
                _driverDataObject = value;
            }
        }


        public void Save()
        {
            // The name comes from Open; a zero-length name makes Save do nothing.
            if (_driverDataFileName.Length == 0) return;

            try
            {
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    // As in Open, a locked file is reported as a file error before any writing
                    // starts. A missing file is recreated along with its folder.
                    FileStream fs = new FileStream(_driverDataFileName, System.IO.FileMode.Open);
                    fs.Close();
                }
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(_driverDataFileName))) 
                        Directory.CreateDirectory(Path.GetDirectoryName(_driverDataFileName));
                    FileStream fs = System.IO.File.Create(_driverDataFileName);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_ERROR) + "(" + _driverDataFileName + "): " + e.Message, e.GetType().Name);
            }

            try
            {
                // XmlTextWriter given a path creates or overwrites the file. The whole file is
                // replaced by an XML declaration, the shared header comment and the serialized
                // object, indented two spaces.
                using (XmlTextWriter writer = new XmlTextWriter(_driverDataFileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 2;
                    writer.WriteStartDocument();
                    writer.WriteComment(PTxCoreProperties.xmlCommentText);

                    XmlSerializer serializer = new XmlSerializer(typeof(DriverStructureDataType));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");  //Masks the xmlns:xsi and xmlns:xsd generation...
                    serializer.Serialize(writer, _driverDataObject, ns);
                    writer.WriteEndDocument();
                }
            }
            catch (Exception e)
            {
                //Cant do anything if this fails beyond logging or letting the user know a problem exists...
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_WRITE_ERROR) + ": "  + e.Message, e.GetType().Name);
            }
        }
    }


    /// <summary>
    /// Handles the file the same way as the single-type form, and adds keyed access to records in a
    /// List&lt;ListItemDataType&gt; property of the structure.
    /// </summary>
    public class DriverSettings<DriverStructureDataType, ListItemDataType>
    {
        String _driverDataFileName;
        DriverStructureDataType _driverDataObject;
        /// <summary>
        /// Refers to the list held inside _driverDataObject rather than a copy, so records added or
        /// replaced through it are written by the next Save.
        /// </summary>
        List<ListItemDataType> _DriverDataList;

        public DriverSettings()
        {
        }

        public Boolean Open(String fileName)
        {
            _driverDataFileName = fileName;

            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_driverDataFileName))) 
                        Directory.CreateDirectory(Path.GetDirectoryName(_driverDataFileName));
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FOLDER_ERROR) + ": " + e.Message, e.GetType().Name);
            }

            try
            {
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    FileStream fs = new FileStream(_driverDataFileName, System.IO.FileMode.Open);
                    fs.Close();
                    XmlSerializer serializer = new XmlSerializer(typeof(DriverStructureDataType));
                    using (TextReader reader = new StreamReader(_driverDataFileName))
                    {
                        _driverDataObject = (DriverStructureDataType)serializer.Deserialize(reader);
                    }
                }
                else
                {
                    FileStream fs = System.IO.File.Create(_driverDataFileName);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                //Move any invalid files to a unique Settings.error filename (if it exists already, delete it first!)...
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    String errorFileName = _driverDataFileName + ".error";
                    if (System.IO.File.Exists(errorFileName)) System.IO.File.Delete(errorFileName);
                    System.IO.File.Move(_driverDataFileName, errorFileName);
                }
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_ERROR) + "(" + fileName + "): " + e.Message, e.GetType().Name);
            }

            try
            {
                if (_driverDataObject == null)
                {
                    _driverDataObject = (DriverStructureDataType)Activator.CreateInstance(typeof(DriverStructureDataType));
                    Save();
                }

                // The structure type must expose a public property of exactly type
                // List<ListItemDataType>, and the first one found is used. If there is none, or
                // that property holds null, this field is null.
                PropertyInfo[] pi = typeof(DriverStructureDataType).GetProperties();
                foreach (PropertyInfo property in pi)
                {
                    if (property.PropertyType == typeof(List<ListItemDataType>))
                    {
                        _DriverDataList = (List<ListItemDataType>)property.GetValue(_driverDataObject, null);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_OBJECT_ERROR) + ": " + e.Message, e.GetType().Name);
            }

            return true;
        }

        public ListItemDataType GetRecord(string attributeKey, string attributeValue)
        {
            // Runs a linear search that compares the string form of the property named
            // attributeKey with attributeValue, case-sensitively. attributeKey must name a public
            // property, and each record's value must be non-null.
            foreach (ListItemDataType rec in _DriverDataList)
            {
                string recValue = typeof(ListItemDataType).GetProperty(attributeKey).GetValue(rec, null).ToString();

                if (recValue == attributeValue) return rec;
            }

            //This version auto-adds a record - meaning you will always get back a valid record for the provided index...
            ListItemDataType newRecord = (ListItemDataType)Activator.CreateInstance(typeof(ListItemDataType));
            // SetValue passes a string, so the key property must be string-typed. For example,
            // GetRecord("Id", "7") with no match adds a record whose Id is "7", saves the file and
            // returns that record.
            typeof(ListItemDataType).GetProperty(attributeKey).SetValue(newRecord, attributeValue, null);

            _DriverDataList.Add(newRecord);
            Save();

            return newRecord;
        }

        /// <summary>
        /// Replaces the first record whose key matches. Nothing is saved and no record is added, so
        /// a false result means the value was absent and the list is unchanged.
        /// </summary>
        public Boolean SetRecord(string attributeKey, string attributeValue, ListItemDataType recordValue)
        {
            for (int i = 0; i < _DriverDataList.Count; i++)
            {
                string recValue = typeof(ListItemDataType).GetProperty(attributeKey).GetValue(_DriverDataList[i], null).ToString();

                if (recValue == attributeValue)
                {
                    _DriverDataList[i] = recordValue;
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Works the same as the single-type Save; the list is written as part of
        /// _driverDataObject.
        /// </summary>
        public void Save()
        {
            if (_driverDataFileName.Length == 0) return;

            try
            {
                if (System.IO.File.Exists(_driverDataFileName))
                {
                    FileStream fs = new FileStream(_driverDataFileName, System.IO.FileMode.Open);
                    fs.Close();
                }
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(_driverDataFileName))) 
                            Directory.CreateDirectory(Path.GetDirectoryName(_driverDataFileName));
                    FileStream fs = System.IO.File.Create(_driverDataFileName);
                    fs.Close();
                }
            }
            catch (Exception e)
            {
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_ERROR) + "(" + _driverDataFileName + "): " + e.Message, e.GetType().Name);
            }

            try
            {
                using (XmlTextWriter writer = new XmlTextWriter(_driverDataFileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 2;
                    writer.WriteStartDocument();
                    writer.WriteComment(PTxCoreProperties.xmlCommentText);

                    XmlSerializer serializer = new XmlSerializer(typeof(DriverStructureDataType));
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add("", "");  //Masks the xmlns:xsi and xmlns:xsd generation...
                    serializer.Serialize(writer, _driverDataObject, ns);
                    writer.WriteEndDocument();
                }
            }
            catch (Exception e)
            {
                //Cant do anything if this fails beyond logging or letting the user know a problem exists...
                throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.DRIVER_SETTINGS_FILE_WRITE_ERROR) + ": " + e.Message, e.GetType().Name);
            }
        }
    }
}
