using System;
using ASCOM;
using ASCOM.RenlaBex;

namespace WheelClient
{
    /// <summary>
    /// Does the host's part: what an astronomy program (an ASCOM client) and the driver's server do
    /// with the driver. Usage: WheelClient register | unregister | setup | [position ...]
    /// </summary>
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            string Command = args.Length > 0 ? args[0] : "";
            if (Command == "register" || Command == "unregister")
            {
                GxFilterWheel.RegUnregASCOM(Command == "register");
                Console.WriteLine("Driver {0}ed.", Command);
                return 0;
            }
            if (Command == "setup")
            {
                new GxFilterWheel().SetupDialog();
                return 0;
            }

            GxFilterWheel Wheel = new GxFilterWheel();
            Console.WriteLine(Wheel.Name);
            Console.WriteLine(Wheel.DriverInfo);
            Console.WriteLine("Version {0}, supported actions: {1}", Wheel.DriverVersion, string.Join(", ", Wheel.SupportedActions.ToArray()));
            try
            {
                Wheel.Connected = true;
                string[] Names = Wheel.Names;
                int[] Offsets = Wheel.FocusOffsets;
                for (int i = 0; i < Names.Length; i++)
                    Console.WriteLine("Filter {0}: {1}, focus offset {2}", i, Names[i], Offsets[i]);
                foreach (string Position in args)
                {
                    Wheel.Position = short.Parse(Position);
                    Console.WriteLine("Position {0}", Wheel.Position);
                }
                Wheel.Connected = false;
            }
            catch (DriverException e)
            {
                Console.WriteLine("Error: " + e.Message);
                return 1;
            }
            return 0;
        }
    }
}
