// Stand-in for the ASCOM Platform (the host program, not served here): only what
// GxFilterWheel uses. Profile keeps its values in plain files on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ASCOM
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ServedClassNameAttribute : Attribute
    {
        public string DisplayName;

        public ServedClassNameAttribute(string ServedClassName)
        {
            DisplayName = ServedClassName;
        }
    }

    public class DriverException : Exception
    {
        public DriverException(string Message) : base(Message)
        {
        }
    }

    public class InvalidValueException : DriverException
    {
        public InvalidValueException(string PropertyOrMethod, string Value, string Range) : base(PropertyOrMethod + ": " + Value + " is not a valid value, the range is " + Range + ".")
        {
        }
    }

    public class MethodNotImplementedException : DriverException
    {
        public MethodNotImplementedException(string Method) : base(Method + " is not implemented in this driver.")
        {
        }
    }
}

namespace ASCOM.DeviceInterface
{
    public interface IFilterWheelV2
    {
        bool Connected { get; set; }
        string Description { get; }
        string DriverInfo { get; }
        string DriverVersion { get; }
        short InterfaceVersion { get; }
        string Name { get; }
        ArrayList SupportedActions { get; }
        int[] FocusOffsets { get; }
        string[] Names { get; }
        short Position { get; set; }
        void SetupDialog();
        string Action(string actionName, string actionParameters);
        void CommandBlind(string command, bool raw);
        bool CommandBool(string command, bool raw);
        string CommandString(string command, bool raw);
        void Dispose();
    }
}

namespace ASCOM.Utilities
{
    /// <summary>
    /// One file per device type and driver, a line "name=value" each; the description given to
    /// Register is the value with the empty name.
    /// </summary>
    public class Profile : IDisposable
    {
        public string DeviceType = "Telescope";

        string FileOf(string DriverID)
        {
            string Folder = Environment.GetEnvironmentVariable("ASCOM_PROFILE");
            if (string.IsNullOrEmpty(Folder))
                Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ASCOM", "Profile");
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, DeviceType + "." + DriverID + ".txt");
        }

        Dictionary<string, string> Read(string DriverID)
        {
            Dictionary<string, string> Values = new Dictionary<string, string>();
            string FileName = FileOf(DriverID);
            if (File.Exists(FileName))
            {
                foreach (string Line in File.ReadAllLines(FileName))
                {
                    int Split = Line.IndexOf('=');
                    if (Split >= 0)
                        Values[Line.Substring(0, Split)] = Line.Substring(Split + 1);
                }
            }
            return Values;
        }

        static string Key(string Name, string SubKey)
        {
            return SubKey == "" ? Name : SubKey + "\\" + Name;
        }

        public string GetValue(string DriverID, string Name, string SubKey)
        {
            string Value;
            return Read(DriverID).TryGetValue(Key(Name, SubKey), out Value) ? Value : "";
        }

        public void WriteValue(string DriverID, string Name, string Value)
        {
            Dictionary<string, string> Values = Read(DriverID);
            Values[Name] = Value;
            List<string> Lines = new List<string>();
            foreach (KeyValuePair<string, string> Pair in Values)
                Lines.Add(Pair.Key + "=" + Pair.Value);
            File.WriteAllLines(FileOf(DriverID), Lines);
        }

        public void Register(string DriverID, string Description)
        {
            WriteValue(DriverID, "", Description);
        }

        public void Unregister(string DriverID)
        {
            File.Delete(FileOf(DriverID));
        }

        public void Dispose()
        {
        }
    }
}
