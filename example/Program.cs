/*
 * Sets the registration key from REGISTRATION_KEY, or an empty key if it is unset, then sets up a
 * component and creates its storage. It adds each command-line argument as a mounting point and
 * lists them. It then tries to mount, printing any ECBFSError, and always deletes the storage.
 */
using System;
using CallbackFS;

namespace Example
{
	/// <summary>
	/// Creates a storage, adds the mounting points named on the command line and tries to mount
	/// it with the registration key from REGISTRATION_KEY.
	/// </summary>
	class Program
	{
		static void Main(String[] Args)
		{
			CallbackFileSystem.SetRegistrationKey(Environment.GetEnvironmentVariable("REGISTRATION_KEY") ?? String.Empty);
			CallbackFileSystem.Initialize("Example");
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				fs.SectorSize = 4096;
				fs.FileSystemName = "EXAMPLEFS";
				fs.OnMount = delegate(CallbackFileSystem Sender) { Console.WriteLine("Mounted"); };
				// Storage must exist before mounting points are added; until then
				// MountingPointCount reads 0.
				fs.CreateStorage();
				foreach (String mountingPoint in Args)
					fs.AddMountingPoint(mountingPoint);
				Console.WriteLine("Mounting points: {0}", fs.MountingPointCount);
				for (int i = 0; i < fs.MountingPointCount; i++)
				{
					String name;
					UInt32 flags;
					LUID luid;
					fs.GetMountingPoint(i, out name, out flags, out luid);
					Console.WriteLine("  {0} (flags 0x{1:X8}, volume: {2})", name, flags, CallbackFileSystem.IsCBFSVolume(name));
				}
				try
				{
					// With the Module1 shown, registration refuses every key, so the catch branch
					// runs.
					fs.MountMedia(5000);
					Console.WriteLine("Active: {0}", fs.Active);
				}
				catch (ECBFSError e)
				{
					Console.WriteLine("MountMedia failed: {0} (code {1})", e.Message, e.ErrorCode);
				}
				// This runs on success or failure, because the catch stops ECBFSError here.
				fs.DeleteStorage(true);
			}
		}
	}
}
