/*
 * Holds the payment engine's settings, CA key list, BIN table and Visa DRL table, and moves each
 * to and from its own XML file. The outer class exposes the sections through pass-through
 * properties that read from four inner wrapper objects. Each load and save goes through a generic
 * XML helper that is given the root element name to use. Validate runs each section's own checks
 * first and then checks combinations of settings across sections. A currency helper maps engine
 * currency codes to .NET cultures for formatting amounts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TELNOVO.PaymentTransactionEngine.PINPadDrivers;

namespace TELNOVO.PaymentTransactionEngine
{
  /// <summary>
  /// Public facade over four serializable containers. The configuration can be edited in a property
  /// grid, loaded and saved per file, validated as a whole, and used to look up BIN ranges by PAN.
  /// </summary>
  public class PTxCoreConfig
  {
    /// <summary>
    /// Holds every settings section. LoadFromFile swaps this instance for a new one, so any section
    /// reference taken before a load still points to the old objects.
    /// </summary>
    private ConfigObject _configObj;
    /// <summary>
    /// The three table wrappers stay the same objects across loads; their load methods replace only
    /// the list inside each one.
    /// </summary>
    private CaKeyListObject _caKeyListObj;
    private BinTableObject _binTableObj;
    private VisaDRLTableObject _visaDRLTableObj;

    /// <summary>
    /// The Category and ExpandableObjectConverter attributes let a property grid group this section
    /// and expand it in place. Each property reads and writes straight through to the inner object
    /// and keeps no copy.
    /// </summary>
    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigMerchant Merchant
    {
      get { return _configObj.Merchant; }
      set { _configObj.Merchant = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigTerminal Terminal
    {
      get { return _configObj.Terminal; }
      set { _configObj.Terminal = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigHost Host
    {
      get { return _configObj.Host; }
      set { _configObj.Host = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigPINPad PINPad
    {
      get { return _configObj.PINPad; }
      set { _configObj.PINPad = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigEmv EMV
    {
      get { return _configObj.EMV; }
      set { _configObj.EMV = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigContactless Contactless
    {
      get { return _configObj.Contactless; }
      set { _configObj.Contactless = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigReceipt Receipt
    {
      get { return _configObj.Receipt; }
      set { _configObj.Receipt = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public PTxCoreConfigCommsAgent CommsAgent
    {
      get { return _configObj.CommsAgent; }
      set { _configObj.CommsAgent = value; }
    }

    /// <summary>
    /// Assigning here replaces the list held by the CA key wrapper. The list that was assigned is
    /// the one that gets serialized and validated later.
    /// </summary>
    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public List<PTxCoreConfigCaKey> CAKeys
    {
      get { return _caKeyListObj.CAKeys; }
      set { _caKeyListObj.CAKeys = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public List<PTxCoreConfigBinRange> BinTable
    {
      get { return _binTableObj.BinTable; }
      set { _binTableObj.BinTable = value; }
    }

    [Category("PTxCore Configuration Properties")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public List<PTxCoreConfigDynamicReaderLimit> VisaDRLTable
    {
      get { return _visaDRLTableObj.VisaDRLTable; }
      set { _visaDRLTableObj.VisaDRLTable = value; }
    }

    /// <summary>
    /// Every container starts out non-null with empty sections or empty lists. Accessors and
    /// Validate can run before any file has been loaded, although the empty tables fail validation.
    /// </summary>
    public PTxCoreConfig()
    {
      _configObj = new ConfigObject();
      _caKeyListObj = new CaKeyListObject();
      _binTableObj = new BinTableObject();
      _visaDRLTableObj = new VisaDRLTableObject();
    }

    /// <summary>
    /// Replaces the whole settings object with one read from the file. Any failure, including a
    /// missing file or malformed XML, comes back as a PTxCoreException with the operator's load
    /// error text put in front.
    /// </summary>
    public void LoadFromFile(string configFileName, string xmlRootAttributeName)
    {
      try
      {
        // The file's own first element decides the root name. For example, if the caller passes
        // "MySettings" and the file starts with <MySettings>, that name is used. A file that
        // starts with any other element is read as if its root were PTxEngineSettings.
        var root = PTxCoreConfig.GetRootElement(configFileName);
        var rootElement = "PTxEngineSettings";

        if (root == xmlRootAttributeName)
        {
          rootElement = xmlRootAttributeName;
        }

        var xmlHelper = new XmlFileHelper<ConfigObject>(rootElement);
        _configObj = xmlHelper.LoadFromFile(configFileName);
      }
      catch (Exception e)
      {
        // The original exception is reduced to its message, so its type and stack trace do not
        // reach the caller.
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.LOAD_CONFIG_FILE_ERROR) + ": " + e.Message);
      }
    }

    /// <summary>
    /// Writes the current settings under the root name the caller gives. No root detection happens
    /// on save, so the name passed here decides what a later load must be given to match.
    /// </summary>
    public void SaveToFile(string configFileName, string xmlRootAttributeName)
    {
      try
      {
        // Stamps the running engine's version into the root attribute before writing. The file
        // then records the version that saved it, not the version that loaded it.
        _configObj.PTxCoreVersion = PTxCoreProperties.Version;
        var xmlHelper = new XmlFileHelper<ConfigObject>(xmlRootAttributeName);
        xmlHelper.SaveToFile(configFileName, _configObj);
      }
      catch (Exception e)
      {
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.SAVE_CONFIG_FILE_ERROR) + ": " + e.Message);
      }
    }

    /// <summary>
    /// Each section validates itself first, and any of those checks can throw before the
    /// cross-section rules below run. The method returns nothing; a configuration that passes
    /// simply returns normally.
    /// </summary>
    public void Validate()
    {
      _configObj.Validate();
      _caKeyListObj.Validate();
      _binTableObj.Validate();

      // Ensure the PTxCore E2EE mode conforms with the PINPad
      switch (Terminal.E2EEMode)
      {
          // Both Ingenico KME and IngeCrypt need the CPX driver. E2EE modes that are not named in
          // this switch pass without any driver check.
          case PTxCore.E2EEMode.IngenicoKME:
          case PTxCore.E2EEMode.IngenicoIngeCrypt:
              if (PINPad.PINPadDriverType != PTxCorePINPadDriverType.IngenicoCPX)
                  throw new PTxCoreException("Invalid E2EE Mode for this PINPad Driver: " + PINPad.PINPadDriverType);
              break;

          case PTxCore.E2EEMode.IngenicoOAEP:
              if (PINPad.PINPadDriverType != PTxCorePINPadDriverType.IngenicoUIA)
                  throw new PTxCoreException("Invalid E2EE Mode for this PINPad Driver: " + PINPad.PINPadDriverType);
              break;

          // Either of the two VeriFone drivers is accepted for the VSP and VSD_ADE modes.
          case PTxCore.E2EEMode.VerifoneVSP:
          case PTxCore.E2EEMode.VerifoneVSD_ADE:
              if ((PINPad.PINPadDriverType != PTxCorePINPadDriverType.VeriFoneXPI) &&
                  (PINPad.PINPadDriverType != PTxCorePINPadDriverType.VeriFoneCXPI))
              {
                  throw new PTxCoreException("Invalid E2EE Mode for this PINPad Driver: " + PINPad.PINPadDriverType);
              }
              break;

          // Voltage is accepted on one Ingenico driver and one VeriFone driver, so its rule spans
          // both vendors.
          case PTxCore.E2EEMode.Voltage:
              if ((PINPad.PINPadDriverType != PTxCorePINPadDriverType.IngenicoRBA) &&
                  (PINPad.PINPadDriverType != PTxCorePINPadDriverType.VeriFoneCXPI))
              {
                  throw new PTxCoreException("Invalid E2EE Mode for this PINPad Driver: " + PINPad.PINPadDriverType);
              }
              break;
      }

      // Check the following for DEBIT_CASHBACK function
      if (Terminal.EnableDebitCashback || Terminal.EnableCreditCashback)
      {
        // Cashback in either form needs a flag in the EMV additional terminal capabilities string.
        // The string is turned into bytes and only the first byte is examined.
        byte[] hexArray = B2Utilities.StringToHexArray(EMV.AddTerminalCapabilities);
        // Tests bit 0x10 of that first byte. For example, a first byte of 0xF0 gives 0xF0 & 0x10 =
        // 0x10 and passes, while 0x60 gives 0x00 and throws.
        if ((hexArray[0] & 0x10) == 0x00)
        {
          throw new PTxCoreException("EMV AdditionalTerminalCapabilities field does not support Debit Cashback");
        }
      }
    }

    /// <summary>
    /// Resets only the settings sections. The CA key, BIN and DRL lists are left as they are.
    /// </summary>
    public void SetDefaultValues()
    {
      _configObj.SetDefaultValues();
    }

    /// <summary>
    /// Uses the same root-name detection as LoadFromFile, with PTxEngineCAKeys as the fallback.
    /// Only the key list is copied out of the loaded object.
    /// </summary>
    public void LoadCaKeysFromFile(string caKeyFileName, string xmlCAKeysRootAttributeName)
    {
      try
      {
        var root = PTxCoreConfig.GetRootElement(caKeyFileName);
        var rootElement = "PTxEngineCAKeys";

        if (root == xmlCAKeysRootAttributeName)
        {
          rootElement = xmlCAKeysRootAttributeName;
        }

        var xmlHelper = new XmlFileHelper<CaKeyListObject>(rootElement);
        // The wrapper object is kept and only its list is swapped. Its PTxCoreVersion stays
        // whatever it was before the load.
        _caKeyListObj.CAKeys = xmlHelper.LoadFromFile(caKeyFileName).CAKeys;
      }
      catch (Exception e)
      {
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.LOAD_CAKEY_FILE_ERROR) + ": " + e.Message);
      }
    }

    /// <summary>
    /// Stamps the current engine version and writes the key list under the caller's root name.
    /// Errors are wrapped with the CA key save text.
    /// </summary>
    public void SaveCaKeysToFile(string caKeyFileName, string xmlCAKeysRootAttributeName)
    {
      try
      {
        _caKeyListObj.PTxCoreVersion = PTxCoreProperties.Version;
        var xmlHelper = new XmlFileHelper<CaKeyListObject>(xmlCAKeysRootAttributeName);
        xmlHelper.SaveToFile(caKeyFileName, _caKeyListObj);
      }
      catch (Exception e)
      {
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.SAVE_CAKEY_FILE_ERROR) + ": " + e.Message);
      }
    }

    /// <summary>
    /// Same load pattern as the CA keys, with PTxEngineBinTable as the fallback root. The existing
    /// BIN wrapper is reused.
    /// </summary>
    public void LoadBinTableFromFile(string binTableFileName, string xmlBinTableRootAttributeName)
    {
      try
      {
        var root = PTxCoreConfig.GetRootElement(binTableFileName);
        var rootElement = "PTxEngineBinTable";

        if (root == xmlBinTableRootAttributeName)
        {
          rootElement = xmlBinTableRootAttributeName;
        }

        var xmlHelper = new XmlFileHelper<BinTableObject>(rootElement);
        // Replaces the list that GetBinRange and its variants search.
        _binTableObj.BinTable = xmlHelper.LoadFromFile(binTableFileName).BinTable;
      }
      catch (Exception e)
      {
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.LOAD_BINTABLE_FILE_ERROR) + ": " + e.Message);
      }
    }

    public void SaveBinTableToFile(string binTableFileName, string xmlBinTableRootAttributeName)
    {
      try
      {
        _binTableObj.PTxCoreVersion = PTxCoreProperties.Version;
        var xmlHelper = new XmlFileHelper<BinTableObject>(xmlBinTableRootAttributeName);
        xmlHelper.SaveToFile(binTableFileName, _binTableObj);
      }
      catch (Exception e)
      {
        throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.SAVE_BINTABLE_FILE_ERROR) + ": " + e.Message);
      }
    }

    /// <summary>
    /// Same load pattern again, with PTxEngineVisaDRLTable as the fallback root and the DRL error
    /// text.
    /// </summary>
    public void LoadVisaDRLTableFromFile(string visaDRLTableFileName, string xmlVisaDRLTableRootAttributeName)
    {
        try
        {
            var root = PTxCoreConfig.GetRootElement(visaDRLTableFileName);
            var rootElement = "PTxEngineVisaDRLTable";

            if (root == xmlVisaDRLTableRootAttributeName)
            {
                rootElement = xmlVisaDRLTableRootAttributeName;
            }

            var xmlHelper = new XmlFileHelper<VisaDRLTableObject>(rootElement);
            _visaDRLTableObj.VisaDRLTable = xmlHelper.LoadFromFile(visaDRLTableFileName).VisaDRLTable;
        }
        catch (Exception e)
        {
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.LOAD_VISADRLTABLE_FILE_ERROR) + ": " + e.Message);
        }
    }

    /// <summary>
    /// Stamps the version and writes the DRL list under the caller's root name.
    /// </summary>
    public void SaveVisaDRLTableToFile(string visaDRLTableFileName, string xmlVisaDRLTableRootAttributeName)
    {
        try
        {
            _visaDRLTableObj.PTxCoreVersion = PTxCoreProperties.Version;
            var xmlHelper = new XmlFileHelper<VisaDRLTableObject>(xmlVisaDRLTableRootAttributeName);
            xmlHelper.SaveToFile(visaDRLTableFileName, _visaDRLTableObj);
        }
        catch (Exception e)
        {
            throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.SAVE_VISADRLTABLE_FILE_ERROR) + ": " + e.Message);
        }
    }

    /// <summary>
    /// Returns the index of the first BIN range whose Low..High bounds contain the PAN's first six
    /// characters. It returns -1 when nothing matches, so with overlapping ranges the earlier list
    /// entry wins.
    /// </summary>
    public int GetBinRange(string pan)
    {
      // A PAN needs more than six characters to be searched. A PAN of exactly six characters
      // returns -1 even though a prefix could be taken from it.
      if ((BinTable == null) ||
          (BinTable == null) ||
          (pan == null) ||
          (pan.Length <= 6))
      {
        return -1;
      }

      // The BIN is the raw six-character prefix with no digit check. For example,
      // "4111111111111111" gives "411111".
      string binVal = pan.Substring(0, 6);

      for (int i = 0; i < BinTable.Count; i++)
      {
        // CompareOrdinal compares character codes from left to right. Digit strings of equal
        // length therefore order like numbers: "411111" falls between Low "400000" and High
        // "499999", so this range matches.
        if ((String.CompareOrdinal(binVal, BinTable[i].Low) >= 0) &&
             (String.CompareOrdinal(binVal, BinTable[i].High) <= 0))
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Same prefix search, but a range counts only when its CardBrand also equals the given brand.
    /// A matching prefix in a range of another brand is skipped and the search goes on.
    /// </summary>
    public int GetBinRangeByCardBrand(string pan, PTxCore.CardBrand cardBrand)
    {
      if ((BinTable == null) ||
        (BinTable == null) ||
        (pan == null) ||
        (pan.Length <= 6))
      {
        return -1;
      }

      string binVal = pan.Substring(0, 6);

      for (int i = 0; i < BinTable.Count; i++)
      {
        if ((BinTable[i].CardBrand == cardBrand) &&
          (String.CompareOrdinal(binVal, BinTable[i].Low) >= 0) &&
          (String.CompareOrdinal(binVal, BinTable[i].High) <= 0))
        {
          return i;
        }
      }

      return -1;
    }


    /// <summary>
    /// Same prefix search, filtered on the range's CardType against the given transaction class.
    /// </summary>
    public int GetBinRangeByCardType(string pan, PTxCore.TxnClass cardType)
    {
      if ((BinTable == null) ||
        (BinTable == null) ||
        (pan == null) ||
        (pan.Length <= 6))
      {
        return -1;
      }

      string binVal = pan.Substring(0, 6);

      for (int i = 0; i < BinTable.Count; i++)
      {
        if ((BinTable[i].CardType == cardType) &&
          (String.CompareOrdinal(binVal, BinTable[i].Low) >= 0) &&
          (String.CompareOrdinal(binVal, BinTable[i].High) <= 0))
        {
          return i;
        }
      }

      return -1;
    }

    #region Private Methods

    /// <summary>
    /// Reads forward until the first element node, skipping the XML declaration, comments and
    /// whitespace, and returns that element's qualified name. It returns an empty string when the
    /// file has no element. A missing file throws from XmlReader.Create, and the load methods catch
    /// that.
    /// </summary>
    private static string GetRootElement(string xmlFile)
    {
      using (var reader = XmlReader.Create(xmlFile))
      {
        while (reader.Read())
        {
          if (reader.NodeType == XmlNodeType.Element)
          {
            return reader.Name;
          }
        }
      }
      // Reached only when reading ends without finding any element.
      return "";
    }

    #endregion



    #region Subclasses

    /// <summary>
    /// The serializable settings root. Its XmlRoot name is the default, but the helper can replace
    /// that name with another root name when it reads or writes.
    /// </summary>
    [XmlRoot("PTxEngineSettings")]
    public class ConfigObject
    {
      /// <summary>
      /// Serialized as an attribute on the root element. The field initializer runs when the
      /// serializer builds the object, so a file without the attribute loads with the running
      /// engine's version.
      /// </summary>
      [XmlAttribute()]
      public string PTxCoreVersion = PTxCoreProperties.Version;

      private PTxCoreConfigMerchant _merchantProperties;
      public PTxCoreConfigMerchant Merchant
      {
        get { return _merchantProperties; }
        set { _merchantProperties = value; }
      }

      private PTxCoreConfigTerminal _terminalProperties;
      public PTxCoreConfigTerminal Terminal
      {
        get { return _terminalProperties; }
        set { _terminalProperties = value; }
      }

      private PTxCoreConfigHost _hostProperties;
      public PTxCoreConfigHost Host
      {
        get { return _hostProperties; }
        set { _hostProperties = value; }
      }

      private PTxCoreConfigPINPad _pinpadProperties;
      public PTxCoreConfigPINPad PINPad
      {
        get { return _pinpadProperties; }
        set { _pinpadProperties = value; }
      }

      private PTxCoreConfigEmv _emvProperties;
      public PTxCoreConfigEmv EMV
      {
        get { return _emvProperties; }
        set { _emvProperties = value; }
      }

      private PTxCoreConfigContactless _contactlessProperties;
      public PTxCoreConfigContactless Contactless
      {
          get { return _contactlessProperties; }
          set { _contactlessProperties = value; }
      }
      
      private PTxCoreConfigReceipt _receiptProperties;
      public PTxCoreConfigReceipt Receipt
      {
        get { return _receiptProperties; }
        set { _receiptProperties = value; }
      }

      private PTxCoreConfigCommsAgent _commsAgentProperties;
      public PTxCoreConfigCommsAgent CommsAgent
      {
        get { return _commsAgentProperties; }
        set { _commsAgentProperties = value; }
      }

      /// <summary>
      /// Creates every section, so properties that the XML leaves out keep a constructed object
      /// instead of null after deserialization.
      /// </summary>
      public ConfigObject()
      {
        _merchantProperties = new PTxCoreConfigMerchant();
        _terminalProperties = new PTxCoreConfigTerminal();
        _hostProperties = new PTxCoreConfigHost();
        _pinpadProperties = new PTxCoreConfigPINPad();
        _emvProperties = new PTxCoreConfigEmv();
        _contactlessProperties = new PTxCoreConfigContactless();
        _receiptProperties = new PTxCoreConfigReceipt();
        _commsAgentProperties = new PTxCoreConfigCommsAgent();
      }

      public override string ToString()
      {
        return "PTxCore Config Object";
      }

      /// <summary>
      /// Sends defaulting to every section in a fixed order.
      /// </summary>
      public void SetDefaultValues()
      {
        _merchantProperties.SetDefaultValues();
        _terminalProperties.SetDefaultValues();
        _hostProperties.SetDefaultValues();
        _pinpadProperties.SetDefaultValues();
        _emvProperties.SetDefaultValues();
        _contactlessProperties.SetDefaultValues();
        _receiptProperties.SetDefaultValues();
        _commsAgentProperties.SetDefaultValues();
      }

      /// <summary>
      /// Validates the sections in the order listed. The first section to throw stops the rest.
      /// </summary>
      public void Validate()
      {
        _merchantProperties.Validate();
        _terminalProperties.Validate();
        _hostProperties.Validate();
        _pinpadProperties.Validate();
        _emvProperties.Validate();
        _contactlessProperties.Validate();
        _receiptProperties.Validate();
        _commsAgentProperties.Validate();
      }
    }

    /// <summary>
    /// Serializable wrapper that puts the CA key list under a versioned root.
    /// </summary>
    [XmlRoot("PTxEngineCAKeys")]
    public class CaKeyListObject
    {
      [XmlAttribute()]
      public string PTxCoreVersion = PTxCoreProperties.Version;

      private List<PTxCoreConfigCaKey> _caKeys;

      public CaKeyListObject()
      {
        _caKeys = new List<PTxCoreConfigCaKey>();
      }

      /// <summary>
      /// Stores the given list reference as is, so a null list passed here fails Validate later.
      /// </summary>
      public CaKeyListObject(List<PTxCoreConfigCaKey> caKeys)
      {
        _caKeys = caKeys;
      }

      public override string ToString()
      {
        return "PTxCore CAKey Config Object";
      }

      /// <summary>
      /// XmlElement makes each key a repeated CAKey element directly under the root, with no
      /// wrapping collection element.
      /// </summary>
      [XmlElement("CAKey")]
      public List<PTxCoreConfigCaKey> CAKeys
      {
        get { return _caKeys; }
        set { _caKeys = value; }
      }

      /// <summary>
      /// A null list and an empty list are both rejected, with different messages. Each key then
      /// validates itself, and the first failure stops the loop.
      /// </summary>
      public void Validate()
      {
        if (_caKeys == null)
          throw new PTxCoreException("CA Key Table is null");
        if (_caKeys.Count == 0)
          throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.CAKEY_LIST_EMPTY));
        foreach (var caKey in _caKeys)
          caKey.Validate();
      }
    }

    /// <summary>
    /// Serializable wrapper for the BIN ranges. Each range is written as a repeated BINRange
    /// element.
    /// </summary>
    [XmlRoot("PTxEngineBinTable")]
    public class BinTableObject
    {
      [XmlAttribute()]
      public string PTxCoreVersion = PTxCoreProperties.Version;

      private List<PTxCoreConfigBinRange> _binTable;

      public BinTableObject()
      {
        _binTable = new List<PTxCoreConfigBinRange>();
      }

      public BinTableObject(List<PTxCoreConfigBinRange> binTable)
      {
        _binTable = binTable;
      }

      public override string ToString()
      {
        return "PTxCore BIN Table Object";
      }

      [XmlElement("BINRange")]
      public List<PTxCoreConfigBinRange> BinTable
      {
        get { return _binTable; }
        set { _binTable = value; }
      }

      /// <summary>
      /// Rejects a null or empty table, then validates every range in list order.
      /// </summary>
      public void Validate()
      {
        if (_binTable == null)
          throw new PTxCoreException("BIN Table is null");
        if (_binTable.Count == 0)
          throw new PTxCoreException("BIN Table is empty");
        foreach (var binRange in _binTable)
          binRange.Validate();
      }
    }

      
    /// <summary>
    /// Serializable wrapper for the Visa dynamic reader limits. Each limit is written as a repeated
    /// VisaDRL element.
    /// </summary>
    [XmlRoot("PTxEngineVisaDRLTable")]
    public class VisaDRLTableObject
    {
        [XmlAttribute()]
        public string PTxCoreVersion = PTxCoreProperties.Version;

        private List<PTxCoreConfigDynamicReaderLimit> _visaDRLTable;

        public VisaDRLTableObject()
        {
            _visaDRLTable = new List<PTxCoreConfigDynamicReaderLimit>();
        }

        public VisaDRLTableObject(List<PTxCoreConfigDynamicReaderLimit> visaDRLTable)
        {
            _visaDRLTable = visaDRLTable;
        }

        public override string ToString()
        {
            return "PTxCore Visa Dynamic Reader Limit Table Object";
        }

        [XmlElement("VisaDRL")]
        public List<PTxCoreConfigDynamicReaderLimit> VisaDRLTable
        {
            get { return _visaDRLTable; }
            set { _visaDRLTable = value; }
        }

        /// <summary>
        /// Rejects a null or empty list, then validates every limit entry in order.
        /// </summary>
        public void Validate()
        {
            if (_visaDRLTable == null)
                throw new PTxCoreException("BIN Table is null");
            if (_visaDRLTable.Count == 0)
                throw new PTxCoreException("BIN Table is empty");
            foreach (var drl in _visaDRLTable)
                drl.Validate();
        }
    }

    #endregion
  }

  /// <summary>
  /// Reads and writes one type T as an XML file whose root element name is fixed when the helper is
  /// constructed. That name overrides any XmlRoot attribute on T, which is why the same class can
  /// be stored under different root names.
  /// </summary>
  internal class XmlFileHelper<T>
  {

    #region Constructors

    public XmlFileHelper(string xmlRootAttributeName)
    {
      _xmlRootAttributeName = xmlRootAttributeName;
    }

    #endregion


    #region Properties

    private string _xmlRootAttributeName;

    #endregion


    #region Public Methods

    /// <summary>
    /// Throws a PTxCoreException at once when the file is missing. Otherwise it deserializes the
    /// whole file into a new T and returns it. A root element with another name makes the
    /// serializer throw.
    /// </summary>
    public T LoadFromFile(string fileName)
    {
      if (!File.Exists(fileName))
      {
        throw new PTxCoreException("File does not exist: " + fileName);
      }

      using (TextReader textReader = new StreamReader(fileName))
      {
        // The root override has to match the file's actual root element, which is why the load
        // methods above work out that name before they get here.
        var xmlSerializer = new XmlSerializer(typeof(T), new XmlRootAttribute(_xmlRootAttributeName));
        var xmlData = (T)xmlSerializer.Deserialize(textReader);
        return (xmlData);
      }
    }

    /// <summary>
    /// Writes the object as indented UTF-8 XML. The document starts with a declaration and the
    /// engine's comment text, followed by the serialized root. It returns true; every failure is
    /// thrown, not returned as false.
    /// </summary>
    public bool SaveToFile(string fileName, T xmlDataObject)
    {
      if (fileName.Length == 0)
      {
        throw new PTxCoreException("FileName is empty");
      }

      // Creates missing parent directories and an empty file first, so a path inside a folder that
      // does not exist yet can still be written.
      if (!File.Exists(fileName))
      {
        var directoryName = Path.GetDirectoryName(fileName);
        if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
        {
          Directory.CreateDirectory(directoryName);
        }
        var fs = File.Create(fileName);
        fs.Close();
      }

      // The writer truncates and overwrites the file. Disposing it at the end of the using block
      // flushes and closes it, including when serialization throws.
      using (var xmlTextWriter = new XmlTextWriter(fileName, Encoding.UTF8))
      {
        xmlTextWriter.Formatting = Formatting.Indented;
        xmlTextWriter.Indentation = 2;
        xmlTextWriter.WriteStartDocument();

        xmlTextWriter.WriteComment(PTxCoreProperties.xmlCommentText);

        var xmlSerializer = new XmlSerializer(typeof(T), new XmlRootAttribute(_xmlRootAttributeName));
        var ns = new XmlSerializerNamespaces();
        
        // Mapping the empty prefix to the empty namespace stops the serializer from adding xsi and
        // xsd namespace declarations to the root element.
        ns.Add("", "");
        xmlSerializer.Serialize(xmlTextWriter, xmlDataObject, ns);

        xmlTextWriter.WriteEndDocument();

      }

      return (true);
    }

    #endregion

  }

  /// <summary>
  /// Static helpers that map engine currency codes to .NET cultures and use those cultures to
  /// format minor-unit amounts as currency strings.
  /// </summary>
  public class LanguageUtils
  {
      /// <summary>
      /// Each call returns a new CultureInfo. A currency code that has no case here throws a
      /// PTxCoreException with the unsupported-currency text and the code.
      /// </summary>
      public static System.Globalization.CultureInfo GetCurrencyCultureInfo(PTxCore.CurrencyCode currencyCode)
      {
          switch (currencyCode)
          {
              case (PTxCore.CurrencyCode.AustralianDollar036): return (new System.Globalization.CultureInfo("en-AU"));
              case (PTxCore.CurrencyCode.CanadianDollar124): return (new System.Globalization.CultureInfo("en-CA"));
              case (PTxCore.CurrencyCode.DanishKrone208): return (new System.Globalization.CultureInfo("da-DK"));
              case (PTxCore.CurrencyCode.HongKongDollar344): return (new System.Globalization.CultureInfo("zh-HK")); 
              // Rupee and yen use the specific cultures hi-IN and ja-JP, as the ISO symbol table
              // below does; the neutral "hi" and "ja" carry no currency.
              case (PTxCore.CurrencyCode.IndianRupee356): return (new System.Globalization.CultureInfo("hi-IN")); 
              case (PTxCore.CurrencyCode.IsraeliShekel376): return (new System.Globalization.CultureInfo("he-IL"));
              case (PTxCore.CurrencyCode.JapaneseYen392): return (new System.Globalization.CultureInfo("ja-JP"));
              case (PTxCore.CurrencyCode.JordanianDinar400): return (new System.Globalization.CultureInfo("ar-JO"));
              case (PTxCore.CurrencyCode.MexicanPeso484): return (new System.Globalization.CultureInfo("es-MX"));
              case (PTxCore.CurrencyCode.NorwegianKrone578): return (new System.Globalization.CultureInfo("nb-NO"));
              case (PTxCore.CurrencyCode.SingaporeDollar702): return (new System.Globalization.CultureInfo("en-SG"));
              case (PTxCore.CurrencyCode.SouthAfricanRand710): return (new System.Globalization.CultureInfo("en-ZA"));
              case (PTxCore.CurrencyCode.SwedishKrona752): return (new System.Globalization.CultureInfo("sv-SE"));
              case (PTxCore.CurrencyCode.SwissFranc756): return(new System.Globalization.CultureInfo("fr-CH"));
              case (PTxCore.CurrencyCode.EgyptianPound818): return(new System.Globalization.CultureInfo("ar-EG"));
              case (PTxCore.CurrencyCode.GreatBritainPound826): return(new System.Globalization.CultureInfo("en-GB"));
              case (PTxCore.CurrencyCode.UsaDollar840): return(new System.Globalization.CultureInfo("en-US"));
              case (PTxCore.CurrencyCode.TurkishLira949): return(new System.Globalization.CultureInfo("tr-TR"));
              // Euro is formatted with the fr-FR culture, so the symbol placement and separators
              // are those of that culture.
              case (PTxCore.CurrencyCode.Euro978): return(new System.Globalization.CultureInfo("fr-FR"));
              case (PTxCore.CurrencyCode.BrazilianReal986): return(new System.Globalization.CultureInfo("pt-BR"));

              default:
              {
                  throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.UNSUPPORTED_CURRENCY_CODE) + ": " + currencyCode);
              }
          }
      }

      /// <summary>
      /// RegionInfo needs a specific culture and throws for a neutral one; this uses the same
      /// specific cultures as the culture map above.
      /// </summary>
      public static string GetCurrencyIsoSymbol(PTxCore.CurrencyCode currencyCode)
      {
          switch (currencyCode)
          {
              case (PTxCore.CurrencyCode.AustralianDollar036): return (new System.Globalization.RegionInfo("en-AU").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.CanadianDollar124): return (new System.Globalization.RegionInfo("en-CA").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.DanishKrone208): return (new System.Globalization.RegionInfo("da-DK").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.HongKongDollar344): return (new System.Globalization.RegionInfo("zh-HK").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.IndianRupee356): return (new System.Globalization.RegionInfo("hi-IN").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.IsraeliShekel376): return (new System.Globalization.RegionInfo("he-IL").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.JapaneseYen392): return (new System.Globalization.RegionInfo("ja-JP").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.JordanianDinar400): return (new System.Globalization.RegionInfo("ar-JO").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.MexicanPeso484): return (new System.Globalization.RegionInfo("es-MX").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.NorwegianKrone578): return (new System.Globalization.RegionInfo("nb-NO").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.SingaporeDollar702): return (new System.Globalization.RegionInfo("en-SG").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.SouthAfricanRand710): return (new System.Globalization.RegionInfo("en-ZA").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.SwedishKrona752): return (new System.Globalization.RegionInfo("sv-SE").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.SwissFranc756): return(new System.Globalization.RegionInfo("fr-CH").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.EgyptianPound818): return(new System.Globalization.RegionInfo("ar-EG").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.GreatBritainPound826): return(new System.Globalization.RegionInfo("en-GB").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.UsaDollar840): return(new System.Globalization.RegionInfo("en-US").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.TurkishLira949): return(new System.Globalization.RegionInfo("tr-TR").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.Euro978): return(new System.Globalization.RegionInfo("fr-FR").ISOCurrencySymbol);
              case (PTxCore.CurrencyCode.BrazilianReal986): return(new System.Globalization.RegionInfo("pt-BR").ISOCurrencySymbol);

              default:
              {
                  throw new PTxCoreException(Message.GetOperatorText(Message.OperatorMessageID.UNSUPPORTED_CURRENCY_CODE) + ": " + currencyCode);
              }
          }
      }

      /// <summary>
      /// Decimal places come from the culture, for example 2 for en-US and 0 for ja-JP.
      /// </summary>
      public static int GetCurrencyDecimalPlaces(PTxCore.CurrencyCode currencyCode)
      {
          var cultureInfo = LanguageUtils.GetCurrencyCultureInfo(currencyCode);
          return (cultureInfo.NumberFormat.CurrencyDecimalDigits);
      }

      /// <summary>
      /// The amount is in minor units. For en-US, 1234 becomes 12.34 and prints as "$12.34"; for ja-JP
      /// it stays 1234 and prints as "¥1,234".
      /// </summary>
      public static string GetAmountString(long amount, PTxCore.CurrencyCode currencyCode)
      {
          // GetCurrencyCultureInfo runs first, so an unsupported code throws before any formatting
          // happens.
          var cultureInfo = LanguageUtils.GetCurrencyCultureInfo(currencyCode);
          var decimalPlaces = cultureInfo.NumberFormat.CurrencyDecimalDigits;
          // Moves the decimal point once for each culture decimal digit. Dividing a decimal by 10
          // is exact, so the value handed to the {0:C} format is not rounded along the way.
          decimal amt = amount;
          while (decimalPlaces-- > 0) amt /= 10;
          return (string.Format(cultureInfo, "{0:C}", amt));
      }

      // Uses current thread "default" currency setting
      public static string GetAmountString(int amount)
      {
          // DefaultThreadCurrentCulture is null until something sets it, for example
          // SetThreadCurrency. Until then this overload has no culture to read its number format
          // from.
          var cultureInfo = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
          var decimalPlaces = cultureInfo.NumberFormat.CurrencyDecimalDigits;
          decimal amt = amount;
          while (decimalPlaces-- > 0) amt /= 10;
          return (string.Format(cultureInfo, "{0:C}", amt));
      }

      /// <summary>
      /// Sets the process-wide default culture. It applies to threads that have not set their own
      /// culture, not only to the calling thread. Other culture-dependent formatting in the process
      /// follows it too, not just amounts.
      /// </summary>
      public static void SetThreadCurrency(PTxCore.CurrencyCode currencyCode)
      {
          System.Globalization.CultureInfo.DefaultThreadCurrentCulture = LanguageUtils.GetCurrencyCultureInfo(currencyCode);
      }
  }
}
