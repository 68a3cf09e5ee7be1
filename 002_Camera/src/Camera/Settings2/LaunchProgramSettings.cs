/*
 * Holds the settings for starting an external program and saves and restores them by name through
 * .NET serialization. GetObjectData writes seven named entries, and the private constructor reads
 * them back. If the license flag or the interval entry is missing, the constructor falls back to
 * their zero values. Equality, hashing and Clone all cover the same seven properties, so a new
 * property must be added to each of them, to SetDefaults and to both serialization members.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Camera.Settings2
{
    [Serializable]
    public sealed class LaunchProgramSettings : ILaunchProgramSettings
    {
        public string FileFullName { get; set; }

        public string Parameters { get; set; }

        public bool IsToPassDetectedLicenseAsParameter { get; set; }

        public string StartInfolder { get; set; }

        public ProcessWindowStyle WindowStyle { get; set; }

        public TimeSpan ProgramInterval { get; set; }

        public bool BringToFrontIfAlreadyRunning { get; set; }

        public LaunchProgramSettings()
        {
            SetDefaults();
        }

        /// <summary>
        /// Returns a separate instance with all seven properties copied. The new object's
        /// constructor runs SetDefaults first, and the initializer then overwrites every value.
        /// </summary>
        public object Clone()
        {
            return new LaunchProgramSettings
                   {
                       Parameters = Parameters,
                       IsToPassDetectedLicenseAsParameter = IsToPassDetectedLicenseAsParameter,
                       FileFullName = FileFullName,
                       StartInfolder = StartInfolder,
                       WindowStyle = WindowStyle,
                       ProgramInterval = ProgramInterval,
                       BringToFrontIfAlreadyRunning = BringToFrontIfAlreadyRunning
                   };
        }

        /// <summary>
        /// These entry names must exactly match the names the private constructor reads, or
        /// previously saved data can no longer be read.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            info.AddValue("StartInfolder", StartInfolder);
            info.AddValue("FileFullName", FileFullName);
            info.AddValue("Parameters", Parameters);
            info.AddValue("IsToPassDetectedLicenseAsParameter", IsToPassDetectedLicenseAsParameter);
            info.AddValue("WindowStyle", WindowStyle, typeof(ProcessWindowStyle));
            info.AddValue("ProgramInterval", ProgramInterval, typeof(TimeSpan));
            info.AddValue("BringToFrontIfAlreadyRunning", BringToFrontIfAlreadyRunning, typeof(bool));
        }

#pragma warning disable RedundantAssignment
        /// <summary>
        /// After recent updates, when the application loads for the FIRST time, the application settings is incompatible and using this means that the first time the app loads, the 
        /// settings will default values.
        /// </summary>
        private static object TryGetvalue(SerializationInfo serializationInfo, string propertyName, Type propertyType)
        {
            try
            {
                return serializationInfo.GetValue(propertyName, propertyType);
            }
            catch (Exception)
            {
                return null;
            }
        }
#pragma warning restore RedundantAssignment

        /// <summary>
        /// Does not call SetDefaults, so each property holds its type's default value until it is
        /// assigned, and the two fallbacks below rely on that.
        /// </summary>
        private LaunchProgramSettings(SerializationInfo serializationInfo, StreamingContext context)
        {
            if (serializationInfo == null)
                throw new ArgumentNullException("serializationInfo");

            // The three strings, the window style and the bring-to-front flag are read strictly:
            // if an entry is absent, the read throws and deserialization fails.
            StartInfolder = serializationInfo.GetString("StartInfolder");
            FileFullName = serializationInfo.GetString("FileFullName");
            Parameters = serializationInfo.GetString("Parameters");

            IsToPassDetectedLicenseAsParameter = (bool?) TryGetvalue(serializationInfo, "IsToPassDetectedLicenseAsParameter", typeof (bool)) ??
                                                 IsToPassDetectedLicenseAsParameter;

            WindowStyle = (ProcessWindowStyle)serializationInfo.GetValue("WindowStyle", typeof(ProcessWindowStyle));
            // Example: for data saved without a "ProgramInterval" entry, GetValue throws,
            // TryGetvalue returns null, the nullable cast gives null and the interval stays
            // TimeSpan.Zero.
            ProgramInterval = (TimeSpan?) TryGetvalue(serializationInfo, "ProgramInterval", typeof (TimeSpan)) ??
                              ProgramInterval;
            BringToFrontIfAlreadyRunning = serializationInfo.GetBoolean("BringToFrontIfAlreadyRunning");
        }

        /// <summary>
        /// Returns false when other is null or does not implement ILaunchProgramSettings, because
        /// the as cast then yields null.
        /// </summary>
        public bool Equals(SettingsContract.ISettings other)
        {
            return Equals(other as ILaunchProgramSettings);
        }

        public void SetDefaults()
        {
            StartInfolder = string.Empty;
            FileFullName = string.Empty;
            Parameters = string.Empty;
            IsToPassDetectedLicenseAsParameter = false;
            WindowStyle = ProcessWindowStyle.Normal;
            ProgramInterval = TimeSpan.Zero;
            BringToFrontIfAlreadyRunning = false;
        }

        private bool Equals(ILaunchProgramSettings other)
        {
            if (other == null)
                return false;

            // The strings and the window style go through the static object.Equals, which treats
            // two nulls as equal. The other three properties compare by value.
            return ReferenceEquals(this, other) ||
                   Equals(other.FileFullName, FileFullName) &&
                   Equals(other.Parameters, Parameters) &&
                   other.IsToPassDetectedLicenseAsParameter.Equals(IsToPassDetectedLicenseAsParameter) &&
                   Equals(other.StartInfolder, StartInfolder) && Equals(other.WindowStyle, WindowStyle) &&
                   other.ProgramInterval.Equals(ProgramInterval) &&
                   other.BringToFrontIfAlreadyRunning.Equals(BringToFrontIfAlreadyRunning);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The class is sealed, so this check accepts only LaunchProgramSettings itself and
            // rejects other ILaunchProgramSettings implementations, which Equals(ISettings) would
            // still compare.
            if (obj.GetType() != typeof (LaunchProgramSettings))
                return false;

            return Equals((ILaunchProgramSettings) (LaunchProgramSettings) obj);
        }

        /// <summary>
        /// Combines the same seven properties that equality compares, so equal instances hash
        /// equally. Null strings contribute 0, and unchecked lets the multiply by 397 wrap on
        /// overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = FileFullName != null ? FileFullName.GetHashCode() : 0;
                result = (result*397) ^ (Parameters != null ? Parameters.GetHashCode() : 0);
                result = (result*397) ^ IsToPassDetectedLicenseAsParameter.GetHashCode();
                result = (result*397) ^ (StartInfolder != null ? StartInfolder.GetHashCode() : 0);
                result = (result*397) ^ WindowStyle.GetHashCode();
                result = (result*397) ^ ProgramInterval.GetHashCode();
                result = (result*397) ^ BringToFrontIfAlreadyRunning.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// The static object.Equals returns true for two nulls and false when only one side is
        /// null. Otherwise it calls the Equals(object) override.
        /// </summary>
        public static bool operator ==(LaunchProgramSettings lvalue, LaunchProgramSettings rvalue)
        {
            return Equals(lvalue, rvalue);
        }

        public static bool operator !=(LaunchProgramSettings lvalue, LaunchProgramSettings rvalue)
        {
            return !Equals(lvalue, rvalue);
        }
    }
}
