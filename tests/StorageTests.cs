/*
 * Runs the component against Module1's in-memory tables with a storage created. NewStorage
 * initialises the component and creates one, and each fact then works on mounting points, icons,
 * process lists, caches, change notifications or the request context. Module1's registration call
 * always fails, so media is never mounted: Active stays false while StoragePresent is true, and
 * the 'Storage is Active' checks fire on the storage's presence alone. Module1 keeps mounting
 * points inside each storage entry, so deleting or disposing a storage drops its names from
 * IsCBFSVolume.
 */
using System;
using System.IO;
using Xunit;

namespace CallbackFS.Tests
{
	/// <summary>
	/// What the component does with a storage. The stand-in's tables are shared by tests that run
	/// in parallel, so each test uses mounting-point names of its own.
	/// </summary>
	public class StorageTests
	{
		/// <summary>
		/// CreateStorage throws error 21 until the component is initialised, and calling Initialize
		/// again in every test is accepted.
		/// </summary>
		private static CallbackFileSystem NewStorage()
		{
			CallbackFileSystem.Initialize("CallbackFS.Tests");
			CallbackFileSystem fs = new CallbackFileSystem();
			fs.CreateStorage();
			return fs;
		}

		[Fact]
		public void StorageIsCreatedAndDeleted()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				Assert.True(fs.StoragePresent);
				Assert.False(fs.Active);
				// CreateStorage and the SectorSize setter refuse once a storage exists, so the
				// message reads 'Storage is Active' even though Active is false.
				Assert.Equal("Storage is Active", Assert.Throws<ECBFSError>(() => fs.CreateStorage()).Message);
				Assert.Equal("Storage is Active", Assert.Throws<ECBFSError>(() => fs.SectorSize = 1024).Message);
				fs.DeleteStorage();
				Assert.False(fs.StoragePresent);
				Assert.Equal("Storage is Not Active", Assert.Throws<ECBFSError>(() => fs.AddMountingPoint(@"L:\Deleted")).Message);
			}

			// Disposing without deleting first still removes the storage, and the mounting point
			// goes with it because Module1 removes the whole storage entry.
			CallbackFileSystem disposed = NewStorage();
			disposed.AddMountingPoint(@"L:\Disposed");
			disposed.Dispose();
			Assert.False(disposed.StoragePresent);
			Assert.False(CallbackFileSystem.IsCBFSVolume(@"L:\Disposed"));
		}

		[Fact]
		public void MountingPointsAreAddedReadAndDeleted()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				fs.AddMountingPoint(@"M:\One");
				fs.AddMountingPoint(@"M:\Two");
				Assert.Equal(2, fs.MountingPointCount);
				String name;
				UInt32 flags;
				LUID luid;
				// Mounting points keep the order in which they were added, so index 1 is the
				// second one. Simple ones carry CBFS_SYMLINK_SIMPLE as their flags.
				fs.GetMountingPoint(1, out name, out flags, out luid);
				Assert.Equal(@"M:\Two", name);
				Assert.Equal(CallbackFileSystem.CBFS_SYMLINK_SIMPLE, flags);
				Assert.True(CallbackFileSystem.IsCBFSVolume(@"M:\One"));
				Assert.False(CallbackFileSystem.IsCBFSVolume(@"M:\Three"));

				// Removing index 0 shifts M:\Two down to index 0.
				fs.DeleteMountingPoint(0);
				Assert.Equal(1, fs.MountingPointCount);
				fs.GetMountingPoint(0, out name, out flags, out luid);
				Assert.Equal(@"M:\Two", name);
				Assert.False(CallbackFileSystem.IsCBFSVolume(@"M:\One"));

				// Without forcing, deletion fails with 5 while a mounting point remains, and both
				// the storage and its point are left in place.
				Assert.Equal(5, Assert.Throws<ECBFSError>(() => fs.DeleteStorage(false)).ErrorCode);
				Assert.True(fs.StoragePresent);
				Assert.Equal(1, fs.MountingPointCount);

				fs.DeleteStorage(true);
				Assert.False(fs.StoragePresent);
				// Once the storage ID is back to UInt32.MaxValue, MountingPointCount returns 0
				// without a native call instead of throwing for an unknown storage.
				Assert.Equal(0, fs.MountingPointCount);
				Assert.False(CallbackFileSystem.IsCBFSVolume(@"M:\Two"));
			}
		}

		[Fact]
		public void MountingPointNamesAndIndexesAreChecked()
		{
			using (CallbackFileSystem first = NewStorage())
			using (CallbackFileSystem second = NewStorage())
			{
				first.AddMountingPoint(@"N:\Taken");
				// Names are checked across every storage, ignoring case, so the second storage
				// cannot take N:\Taken (183). An empty name fails with 87, and index 0 on a
				// storage with no points is out of range (87).
				Assert.Equal(87, Assert.Throws<ECBFSError>(() => second.AddMountingPoint("")).ErrorCode);
				Assert.Equal(183, Assert.Throws<ECBFSError>(() => second.AddMountingPoint(@"N:\Taken")).ErrorCode);
				Assert.Equal(87, Assert.Throws<ECBFSError>(() => second.DeleteMountingPoint(0)).ErrorCode);
			}
		}

		[Fact]
		public void MountMediaIsRefusedWithoutAValidKey()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				Assert.Equal("Storage is Not Active", Assert.Throws<ECBFSError>(() => fs.MountMedia(1000)).Message);
				fs.FileSystemName = "TESTFS";
				fs.OnMount = delegate(CallbackFileSystem Sender) { };
				CallbackFileSystem.Initialize("CallbackFS.Tests");
				fs.CreateStorage();
				// CbFsRegisterCallback refuses any existing storage with 7055. MountMedia then
				// frees the callback context and throws, leaving the storage present and inactive.
				ECBFSError error = Assert.Throws<ECBFSError>(() => fs.MountMedia(1000));
				Assert.Equal(7055, error.ErrorCode);
				Assert.Equal("Not valid license key", error.Message);
				Assert.False(fs.Active);
				Assert.True(fs.StoragePresent);
			}
		}

		[Fact]
		public void IconsAreSetAndResetWhenInstalled()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				Assert.Equal("Storage is Not Active", Assert.Throws<ECBFSError>(() => fs.SetIcon("TestIcon")).Message);
			}
			String folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			// CbFsIconInstalled only checks that IconId plus '.ico' exists in the folder named by
			// CALLBACKFS_ICONS, so an empty file is enough.
			File.WriteAllBytes(Path.Combine(folder, "TestIcon.ico"), new byte[0]);
			Environment.SetEnvironmentVariable("CALLBACKFS_ICONS", folder);
			try
			{
				using (CallbackFileSystem fs = NewStorage())
				{
					Assert.True(fs.IconInstalled("TestIcon"));
					Assert.False(fs.IconInstalled("Missing"));
					fs.SetIcon("TestIcon");
					fs.ResetIcon();
					Assert.Equal(2, Assert.Throws<ECBFSError>(() => fs.SetIcon("Missing")).ErrorCode);
				}
			}
			finally
			{
				// The variable is process-wide, so it is cleared even when an assertion fails.
				Environment.SetEnvironmentVariable("CALLBACKFS_ICONS", null);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void ProcessListsAreChangedByIdAndByName()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				fs.AddGrantedProcess("", 1234, true, CbFsDesiredAccess.daRead | CbFsDesiredAccess.daWrite);
				fs.AddGrantedProcess("Editor.exe", 0, false, CbFsDesiredAccess.daRead);
				fs.AddDeniedProcess("", 4321, false, CbFsDesiredAccess.daWrite);
				fs.AddDeniedProcess("Shell.exe", 0, false, CbFsDesiredAccess.daRead);

				// ID 1234 was granted, not denied. The two lists are separate, so removing it from
				// the denied list finds nothing and fails with 2.
				Assert.Equal(2, Assert.Throws<ECBFSError>(() => fs.DeleteDeniedProcess("", 1234)).ErrorCode);
				fs.DeleteGrantedProcess("", 1234);
				// Names are removed ignoring case, so 'EDITOR.EXE' removes 'Editor.exe'.
				fs.DeleteGrantedProcess("EDITOR.EXE", 0);
				fs.DeleteDeniedProcess("", 4321);
				fs.DeleteDeniedProcess("shell.exe", 0);
				// A removal that changes nothing fails with 2, whereas adding an entry that
				// already exists succeeds.
				Assert.Equal(2, Assert.Throws<ECBFSError>(() => fs.DeleteGrantedProcess("", 1234)).ErrorCode);
				Assert.Equal(2, Assert.Throws<ECBFSError>(() => fs.DeleteDeniedProcess("Shell.exe", 0)).ErrorCode);
			}
		}

		[Fact]
		public void CachesAreSetWhileTheStorageIsPresent()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				// While the file cache is enabled, CacheSize is refused once a storage exists.
				// After FileCacheEnabled is set to false, the same value is accepted.
				Assert.Equal("Storage is Active", Assert.Throws<ECBFSError>(() => fs.CacheSize = 1 << 20).Message);
				fs.FileCacheEnabled = false;
				fs.CacheSize = 1 << 20;
				fs.CachePolicyPurgeOnClose = true;
				fs.CachePolicyPurgeOnClose = false;
				fs.CachePolicyWriteThrough = true;
				fs.CachePolicyWriteThrough = false;
				Assert.True(fs.ReleaseUnusedFiles());
			}
		}

		[Fact]
		public void DirectoryChangesAreNotified()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				Assert.True(fs.NotifyDirectoryChange(@"\Folder\File.txt", CbFsNotifyFileAction.faAdded, false));
				// An empty file name is reported as false rather than thrown.
				Assert.False(fs.NotifyDirectoryChange("", CbFsNotifyFileAction.faRemoved, true));
			}
		}

		[Fact]
		public unsafe void RequestContextComesFromTheVcb()
		{
			using (CallbackFileSystem fs = NewStorage())
			{
				// With no VCB set, the token comes back as IntPtr.Zero and resetting the timeout
				// fails.
				Assert.Equal(IntPtr.Zero, fs.GetOriginatorToken());
				Assert.False(fs.ResetTimeout(5000));

				CBFS_VCB vcb = new CBFS_VCB();
				vcb.OriginatorToken = new IntPtr(0x1234);
				// vcb is a local of an unmanaged struct type, so its address can be taken without
				// fixed. The pointer stays valid only until this method returns.
				fs.VCB = (IntPtr)(&vcb);
				Assert.Equal(new IntPtr(0x1234), fs.GetOriginatorToken());
				Assert.True(fs.ResetTimeout(5000));
				// ResetTimeout writes through the pointer into the local struct, which is why the
				// new timeout shows up in vcb.
				Assert.Equal(5000u, vcb.Timeout);
			}
		}
	}
}
