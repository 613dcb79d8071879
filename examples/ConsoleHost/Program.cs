/*
 * Command-line example that subscribes printers to the channel and sounder listener facades, waits
 * for Enter, and then shuts both facades down. For each name argument it creates two printers, one
 * per facade, both subscribed under that name. The --simulate flag switches the global simulate
 * mode on before any subscription is made. The --viewer flag turns on the channel viewer and runs
 * a Windows Forms message loop on the main thread, and a background thread ends that loop when
 * Enter is pressed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Obdatra.SetupProperties;

namespace Torrimex.Obdatra.UDPChannelDataListener.Example
{
    /// <summary>
    /// Prints each value a listener hands it as one line.
    /// </summary>
    class Printer
    {
        private readonly string _Listener;

        public Printer(string listener)
        {
            _Listener = listener;
        }

        private void OnUDPStateVariableChanged(object sender, UDPStateVariableData data)
        {
            // Each line is the label given at construction, a colon, and the data's string form,
            // so the two printers per name keep channel and sounder output apart.
            Console.WriteLine("{0}: {1}", _Listener, data);
        }
    }

    /// <summary>
    /// Does the host's part: ConsoleHost.exe [--simulate] [--viewer] NAME...
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            List<string> names = new List<string>(args);
            // Remove drops only the first occurrence and returns true only if the flag was
            // present, so the flag is not followed as a name; a repeated flag would stay in the
            // list as a name.
            if (names.Remove("--simulate"))
                GlobalProperties.Instance.SimulateMode = SimulateModeEnum.Enabled;
            bool viewer = names.Remove("--viewer");

            // The listeners hold their subscribers through weak references, so they are kept here.
            List<Printer> printers = new List<Printer>();
            // With no names nothing is subscribed, but the program still waits for Enter.
            foreach (string name in names)
            {
                Printer channelPrinter = new Printer("channel");
                UDPChannelDataListenerFacade.Subscribe(channelPrinter, name);
                Printer sounderPrinter = new Printer("sounder");
                UDPChannelSounderDataListenerFacade.Subscribe(sounderPrinter, name);
                printers.Add(channelPrinter);
                printers.Add(sounderPrinter);
            }

            Console.WriteLine("Following {0}; press Enter to end.", string.Join(", ", names.ToArray()));
            if (viewer)
            {
                UDPChannelDataListener.Instance.ShowChannelViewer = true;
                // The context is created on the STA main thread, so work posted to it runs on this
                // thread inside Application.Run.
                SynchronizationContext ui = new WindowsFormsSynchronizationContext();
                // ReadLine blocks this thread, not the message loop; Exit is posted rather than
                // called here so it runs on the thread that owns the loop.
                Thread reader = new Thread(() => { Console.ReadLine(); ui.Post(state => Application.Exit(), null); });
                // As a background thread it cannot keep the process alive after Main returns.
                reader.IsBackground = true;
                reader.Start();
                // With no form, the loop runs until the posted Application.Exit stops it.
                Application.Run();
            }
            else
            {
                Console.ReadLine();
            }

            UDPChannelDataListenerFacade.Shutdown();
            UDPChannelSounderDataListenerFacade.Shutdown();
            // This keeps the list reachable until after both shutdowns; otherwise it could be seen
            // as dead after the loop, and the printers could be collected while events still
            // arrive.
            GC.KeepAlive(printers);
        }
    }
}
