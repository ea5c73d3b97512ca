/*
 * Supplies process-wide constants and settings shared by the engine through one static class.
 * Product name, description, version text and a release timestamp are read from the executing
 * assembly's attributes, identity and file. The remaining members are static switches with
 * defaults; any code in the process can change them and every later reader sees the change.
 * Setters do no locking.
 */
using System;

namespace TELNOVO.PaymentTransactionEngine {
    public static class PTxCoreProperties {
        /// <summary>
        /// The value's unit is not stated here.
        /// </summary>
        public const int SystemTimeout = 120;

        public static string Name {
            get {
                // Indexes the first attribute directly, so an assembly without a product attribute
                // throws IndexOutOfRangeException.
                object[] attribs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                return ((System.Reflection.AssemblyProductAttribute)attribs[0]).Product;
            }
        }

        public static string LongName {
            get {
                // Same rule as Name: a missing description attribute makes this property throw.
                object[] attribs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
                return ((System.Reflection.AssemblyDescriptionAttribute)attribs[0]).Description;
            }
        }

        public static string Version {
            get {
                System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Minor is padded to two digits and the assembly name is appended. Version 2.5.31
                // in an assembly named Core gives "2.05.31 (Core)". The revision number is not
                // shown.
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1:00}.{2:0} ({3})", ver.Major, ver.Minor, ver.Build, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name);
            }
        }

        public static DateTime ReleaseDate {
            // Derived from the assembly file's last write time in local time, not from a value
            // stored in the assembly, so copying or rewriting the file changes it.
            get { return System.IO.File.GetLastWriteTime(System.Reflection.Assembly.GetExecutingAssembly().Location); }
        }

        /// <summary>
        /// Notice text wrapped in newlines, with one newline after each line.
        /// </summary>
        public static readonly string xmlCommentText =
            Environment.NewLine +
            "DALVALIO Payment Transaction Engine" + Environment.NewLine +
            "Copyright (c) by DALVALIO Systems" + Environment.NewLine +
            "NOTICE:  All Rights Reserved.  All information contained herein is, and remains the property of DALVALIO Systems" + Environment.NewLine +
            "and its suppliers, if any.  The intellectual and technical concepts contained herein are proprietary to DALVALIO Systems" + Environment.NewLine +
            "and its suppliers and may be covered by Canadian and Foreign Patents, patents in process, and are protected" + Environment.NewLine +
            "by trade secret or copyright law.  Dissemination of this information or reproduction of this material is strictly forbidden" + Environment.NewLine +
            "unless prior written permission is obtained from DALVALIO Systems." + Environment.NewLine;

        private static string _driversFolder = "";
        public static string DriversFolder {
            get { return _driversFolder; }
            set { _driversFolder = value; }
        }

        /// <summary>
        /// Left at the enum's default value until a caller assigns it.
        /// </summary>
        private static PTxCore.Language _systemLanguage;
        public static PTxCore.Language SystemLanguage {
            get { return _systemLanguage; }
            set { _systemLanguage = value; }
        }

        /// <summary>
        /// Defaults to true; the remaining switches, except the EMV amount prompt, default to
        /// false.
        /// </summary>
        private static bool _hostTraceWithProtocol = true;
        public static bool HostTraceWithProtocol {
            get { return _hostTraceWithProtocol; }
            set { _hostTraceWithProtocol = value; }
        }

        private static bool _allowSslCertificateNameMismatch = false;
        public static bool AllowSslCertificateNameMismatch {
            get { return _allowSslCertificateNameMismatch; }
            set { _allowSslCertificateNameMismatch = value; }
        }

        private static bool _allowPanStorageInBatch = false;
        public static bool AllowPanStorageInBatch {
            get { return _allowPanStorageInBatch; }
            set { _allowPanStorageInBatch = value; }
        }

        private static bool _enableEmvAmountConfirmPrompt = true;
        public static bool EnableEmvAmountConfirmPrompt {
            get { return _enableEmvAmountConfirmPrompt; }
            set { _enableEmvAmountConfirmPrompt = value; }
        }

        private static bool _hostConnectionErrorTesting = false;
        public static bool HostConnectionErrorTesting {
            get { return _hostConnectionErrorTesting; }
            set { _hostConnectionErrorTesting = value; }
        }

        private static bool _hostTimeoutTesting = false;
        public static bool HostTimeoutTesting {
            get { return _hostTimeoutTesting; }
            set { _hostTimeoutTesting = value; }
        }
    }
}
