/*
 * Checks what the component does when no storage has been created, with each failure expected as
 * an ECBFSError that carries a code. Argument checks answer 87, and calls that need a storage
 * answer 6. Facts that need a component build their own in a using block, so none depends on
 * another's state.
 */
using System;
using System.ComponentModel;
using Xunit;

namespace CallbackFS.Tests
{
	/// <summary>
	/// What the component does without a storage.
	/// </summary>
	public class ComponentTests
	{
		[Fact]
		public void InitializeRefusesNullProductName()
		{
			// A valid name goes first to show that a repeated call succeeds. CbFsInitialize
			// refuses only a null name, with 87.
			CallbackFileSystem.Initialize("CallbackFS.Tests");
			ECBFSError error = Assert.Throws<ECBFSError>(() => CallbackFileSystem.Initialize(null));
			Assert.Equal(87, error.ErrorCode);
		}

		[Fact]
		public void IsMatchMaskMatchesWildcards()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				Assert.True(fs.IsMatchMask("report.txt", "*.txt", false));
				Assert.True(fs.IsMatchMask("a.b.c", "*.*", false));
				Assert.True(fs.IsMatchMask("data1.bin", "data?.bin", false));
				Assert.False(fs.IsMatchMask("data12.bin", "data?.bin", false));
				// Here the '*' must give characters back. Its first try ends after 'ab' and fails
				// when 'd' meets 'c'. Only once it has taken 'bc' does the final 'bd' line up.
				Assert.True(fs.IsMatchMask("abcbd", "a*bd", false));
				Assert.False(fs.IsMatchMask("report.txt", "*.doc", false));
				Assert.True(fs.IsMatchMask("README.TXT", "readme.*", false));
				// Only the case-sensitive form treats 'README' and 'readme' as different.
				Assert.False(fs.IsMatchMask("README.TXT", "readme.*", true));
			}
		}

		[Fact]
		public void ErrorMessagesComeFromTheCode()
		{
			ECBFSError licence = new ECBFSError(7055);
			Assert.Equal("Not valid license key", licence.Message);
			Assert.Equal(7055, licence.ErrorCode);
			ECBFSError system = new ECBFSError(87);
			Assert.Equal(new Win32Exception(87).Message, system.Message);
			Assert.Equal(87, system.ErrorCode);
		}

		[Fact]
		public void ProcessListsTakeANameOrAnIdAndNeedAStorage()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				// Giving both a name and a non-zero ID is refused with 87 before any storage is
				// needed. Either one alone passes that check and then fails with 6 because there
				// is no storage.
				Assert.Equal(87, Assert.Throws<ECBFSError>(() => fs.AddGrantedProcess("app.exe", 42, false, CbFsDesiredAccess.daRead)).ErrorCode);
				Assert.Equal(87, Assert.Throws<ECBFSError>(() => fs.DeleteDeniedProcess("app.exe", 42)).ErrorCode);
				Assert.Equal(6, Assert.Throws<ECBFSError>(() => fs.AddDeniedProcess("", 42, false, CbFsDesiredAccess.daWrite)).ErrorCode);
				Assert.Equal(6, Assert.Throws<ECBFSError>(() => fs.DeleteGrantedProcess("app.exe", 0)).ErrorCode);
			}
		}

		[Fact]
		public void SettingsAreChecked()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				Assert.Throws<ArgumentException>(() => fs.SectorSize = 1000);
				Assert.Throws<ArgumentException>(() => fs.SectorSize = 8192);
				fs.SectorSize = 4096;
				// Setting the sector size carries the cluster size along, so 4096 is read back.
				// 6144 is not a multiple of 4096 and is refused.
				Assert.Equal(4096u, fs.ClusterSize);
				Assert.Throws<ArgumentException>(() => fs.ClusterSize = 6144);
				fs.ClusterSize = 8192;
				Assert.Equal(8192u, fs.ClusterSize);
				// 'LONGERTHAN10' has 12 characters and is refused with 87, while 'TESTFS' is
				// accepted.
				Assert.Equal(87, Assert.Throws<ECBFSError>(() => fs.FileSystemName = "LONGERTHAN10").ErrorCode);
				fs.FileSystemName = "TESTFS";
			}
		}

		[Fact]
		public void UnmountMediaWithoutStorageFails()
		{
			using (CallbackFileSystem fs = new CallbackFileSystem())
			{
				Assert.Equal(6, Assert.Throws<ECBFSError>(() => fs.UnmountMedia()).ErrorCode);
				Assert.Equal(6, Assert.Throws<ECBFSError>(() => fs.UnmountMedia(true)).ErrorCode);
			}
		}
	}
}
