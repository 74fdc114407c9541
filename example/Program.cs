// Does the Syble host's part, and no more: configures a folder as a LocalDisk device,
// creates the device through the driver's Factory, connects it and drives its file jobs.
using System;
using System.IO;
using System.Text;
using System.Threading;
using SybleDeviceConfiger;
using ZwSybleConfiger;
using ZwSybleCore;
using ZwSybleCore.Device;
using ZwSybleCore.File;

namespace SybleLocalDiskExample
{
    class Program
    {
        /// <summary>
        /// Main returns 2 when the argument count is wrong, 1 when configuring the folder or
        /// connecting fails, and 0 after the whole run.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: SybleLocalDiskExample.exe FOLDER");
                return 2;
            }
            // The folder is made absolute once, so RootPath, Path and the later outside write all
            // get the same absolute folder.
            string folder = Path.GetFullPath(args[0]);

            ConfigSection section = new ConfigSection();
            DeviceConfigContract contract = new DeviceConfigContract();
            // If SetConfigInfo throws, its message is printed and Main returns 1 before any device
            // exists.
            try
            {
                contract.SetConfigInfo("RootPath", folder);
            }
            catch (Exception e)
            {
                Console.WriteLine("configuring {0} failed: {1}", folder, e.Message);
                return 1;
            }
            // The service wraps the same section, and the ID and SerialNumber printed below are
            // read from that section after this call.
            contract.ModifyConfigWithDeviceInfo(new DeviceConfigService(section));
            section.SetValue("Name", "LocalDisk");
            section.SetValue("Path", folder);
            section.SetValue("CanWrite", "true");
            section.SetValue("SyncDelete", "true");
            Console.WriteLine("volume: ID {0}, serial number {1}", section.GetValue("ID"), section.GetValue("SerialNumber"));

            // The Factory builds the device from the section, so every SetValue above has to run
            // before this line.
            IStorageDevice device = new SybleDevice.Factory().CreateDevice(section);
            // The handler is set before Connect and Pulse, so PrintEvent gets the events the
            // device reports from here on.
            device.FileEventHandler = new FileSystemEvent(PrintEvent);
            if (!device.Connect())
            {
                Console.WriteLine("Connect failed: {0} can't be reached as a LocalDisk device", folder);
                return 1;
            }
            Console.WriteLine("connected: IsConnected {0}, Capability {1}, AvailableSpace {2}",
                device.IsConnected, device.Capability, device.AvailableSpace);

            // Relative paths are built with the device's own separator, not
            // Path.DirectorySeparatorChar.
            char sep = device.PathSeparator;
            string filePath = "docs" + sep + "note.txt";
            IFile file = device.CreateFile(filePath);
            Console.WriteLine("created {0}", file.RelativePathWithName);
            Stream output = file.OpenForWrite();
            byte[] text = Encoding.UTF8.GetBytes("Hello from Syble");
            output.Write(text, 0, text.Length);
            file.Close();

            IFile read = device.GetFile(filePath);
            // StreamReader decodes as UTF-8 by default, which matches the bytes written above.
            string content = new StreamReader(read.OpenForRead()).ReadToEnd();
            read.Close();
            Console.WriteLine("read back \"{0}\", Size {1}", content, read.Size);

            string renamedPath = "docs" + sep + "renamed.txt";
            // Rename takes a path and a bare new name, so renamed.txt stays in docs.
            Console.WriteLine("Rename {0} to renamed.txt: {1}", filePath, device.Rename(filePath, "renamed.txt"));
            Console.WriteLine("HasFile {0}: {1}, {2}: {3}", filePath, device.HasFile(filePath), renamedPath, device.HasFile(renamedPath));
            string movedPath = "papers" + sep + "renamed.txt";
            // After the folder rename, the second HasFile pair checks the file under papers, not
            // docs.
            Console.WriteLine("Rename docs to papers: {0}", device.Rename("docs", "papers"));
            Console.WriteLine("HasFile {0}: {1}, {2}: {3}", renamedPath, device.HasFile(renamedPath), movedPath, device.HasFile(movedPath));

            // This write uses System.IO and goes around the device, so the output after "Pulse:"
            // comes from what Pulse reports.
            File.WriteAllText(Path.Combine(Path.Combine(folder, "papers"), "outside.txt"), "written from outside");
            Console.WriteLine("wrote papers/outside.txt from outside; Pulse:");
            Thread.Sleep(1000);
            device.Pulse();

            // movedPath is where the file should be after both renames.
            device.DeleteFile(movedPath);
            Console.WriteLine("DeleteFile {0}: HasFile {1}", movedPath, device.HasFile(movedPath));
            device.Disconnect();
            Console.WriteLine("disconnected: IsConnected {0}", device.IsConnected);
            return 0;
        }

        /// <summary>
        /// The signature matches FileSystemEvent, and the indent sets events apart from the step
        /// lines.
        /// </summary>
        static void PrintEvent(IStorageDevice sender, DeviceEvent e)
        {
            Console.WriteLine("  event: {0} {1}", e.Type, e.Path);
        }
    }
}
