// Stand-in for the file-system driver's native library, which is a Windows kernel driver and
// can't be had here. It keeps a small model of storages, mounting points and process lists in
// memory so the component's code runs; it mounts nothing, and its registration call refuses
// every key. Status is 1 for success and 0 for failure, with the Win32 code kept per thread for GetLastError().
using System;
using System.Collections.Generic;
using System.IO;

namespace CallbackFS
{
	public struct LUID
	{
		public uint LowPart;
		public int HighPart;
	}

	/// <summary>
	/// The request context that the driver hands to a callback.
	/// </summary>
	public struct CBFS_VCB
	{
		public IntPtr OriginatorToken;
		public uint Timeout;
	}

	public static unsafe class Module1
	{
		// The component's CBFS_SYMLINK_SIMPLE, which this assembly can't see.
		private const uint SymLinkSimple = 0x00010000;

		private class MountingPoint
		{
			public String Name;
			public uint Flags;
		}

		private class ProcessList
		{
			public HashSet<uint> Ids = new HashSet<uint>();
			public HashSet<String> Names = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
		}

		private class Storage
		{
			public List<MountingPoint> MountingPoints = new List<MountingPoint>();
			public ProcessList Granted = new ProcessList();
			public ProcessList Denied = new ProcessList();
		}

		private static readonly object mLock = new object();
		private static readonly Dictionary<uint, Storage> mStorages = new Dictionary<uint, Storage>();
		private static uint mNextStorageId = 0;
		private static String mProductName;
		[ThreadStatic]
		private static uint mLastError;

		private static int Ok()
		{
			mLastError = 0;
			return 1;
		}

		private static int Fail(uint ErrorCode)
		{
			mLastError = ErrorCode;
			return 0;
		}

		private static String Text(char* Value)
		{
			return (Value == null) ? String.Empty : new String(Value);
		}

		public static uint GetLastError()
		{
			return mLastError;
		}

		public static int CbFsInitialize(sbyte* ProductName)
		{
			if (ProductName == null)
				return Fail(87);
			lock (mLock)
				mProductName = new String(ProductName);
			return Ok();
		}

		public static int CbFsCreateStorage(int StorageType, int StorageCharacteristics, Guid* StorageGuid, uint* StorageId)
		{
			lock (mLock)
			{
				// UInt32.MaxValue is the component's "no storage" marker, so it is never handed out.
				if (mNextStorageId == UInt32.MaxValue)
					return Fail(8);
				*StorageId = mNextStorageId++;
				mStorages.Add(*StorageId, new Storage());
				return Ok();
			}
		}

		public static int CbFsDestroyStorage(uint StorageId)
		{
			lock (mLock)
				return mStorages.Remove(StorageId) ? Ok() : Fail(6);
		}

		public static int CbFsUnsetStorageDestroyedNotification(uint StorageId)
		{
			lock (mLock)
				return mStorages.ContainsKey(StorageId) ? Ok() : Fail(6);
		}

		/// <summary>
		/// The licence check: no registration key can be valid here, so this always refuses.
		/// </summary>
		public static int CbFsRegisterCallback(uint StorageId, uint Timeout, char* RegistrationKey, void* Context, uint MinWorkerThreadCount, uint MaxWorkerThreadCount, int ProcessRestrictions, char* FileSystemName)
		{
			lock (mLock)
				return mStorages.ContainsKey(StorageId) ? Fail(7055) : Fail(6);
		}

		public static int CbFsDeregisterCallback(uint StorageId, int ForceUnmount)
		{
			lock (mLock)
				return mStorages.ContainsKey(StorageId) ? Ok() : Fail(6);
		}

		/// <summary>
		/// Non-zero while media is mounted; registration always refuses here, so none ever is.
		/// </summary>
		public static int CbFsIsMediaMounted(uint StorageId)
		{
			lock (mLock)
			{
				if (!mStorages.ContainsKey(StorageId))
					return Fail(6);
				mLastError = 0;
				return 0;
			}
		}

		public static int CbFsCreateSimpleSymLink(uint StorageId, char* SymbolicLinkName)
		{
			String name = Text(SymbolicLinkName);
			lock (mLock)
			{
				Storage storage;
				if (!mStorages.TryGetValue(StorageId, out storage))
					return Fail(6);
				if (name.Length == 0)
					return Fail(87);
				foreach (Storage other in mStorages.Values)
					if (other.MountingPoints.Exists(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
						return Fail(183);
				storage.MountingPoints.Add(new MountingPoint { Name = name, Flags = SymLinkSimple });
				return Ok();
			}
		}

		public static int CbFsGetSymLinkCount(uint StorageId, int* Count)
		{
			lock (mLock)
			{
				Storage storage;
				if (!mStorages.TryGetValue(StorageId, out storage))
					return Fail(6);
				*Count = storage.MountingPoints.Count;
				return Ok();
			}
		}

		/// <summary>
		/// Copies the name, with its terminating zero, into Buffer of BufferLength characters.
		/// </summary>
		public static int CbFsGetSymLink(uint StorageId, int Index, char* Buffer, int BufferLength, uint* Flags, LUID* AuthenticationId)
		{
			lock (mLock)
			{
				Storage storage;
				if (!mStorages.TryGetValue(StorageId, out storage))
					return Fail(6);
				if (Index < 0 || Index >= storage.MountingPoints.Count)
					return Fail(87);
				MountingPoint point = storage.MountingPoints[Index];
				if (point.Name.Length >= BufferLength)
					return Fail(122);
				for (int i = 0; i < point.Name.Length; i++)
					Buffer[i] = point.Name[i];
				Buffer[point.Name.Length] = '\0';
				*Flags = point.Flags;
				// Simple symlinks belong to no logon session.
				*AuthenticationId = new LUID();
				return Ok();
			}
		}

		public static int CbFsDeleteSymLink(uint StorageId, char* SymbolicLinkName, uint Flags, LUID* AuthenticationId)
		{
			String name = Text(SymbolicLinkName);
			LUID luid = *AuthenticationId;
			lock (mLock)
			{
				Storage storage;
				if (!mStorages.TryGetValue(StorageId, out storage))
					return Fail(6);
				int removed = storage.MountingPoints.RemoveAll(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)
					&& p.Flags == Flags && luid.LowPart == 0 && luid.HighPart == 0);
				return (removed != 0) ? Ok() : Fail(2);
			}
		}

		public static int CbFsIsCallbackFsVolume(char* VolumePath)
		{
			String name = Text(VolumePath);
			lock (mLock)
			{
				foreach (Storage storage in mStorages.Values)
					if (storage.MountingPoints.Exists(p => String.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
						return Ok();
				return Fail(2);
			}
		}

		/// <summary>
		/// Stands in for the system's icon registry: an icon is installed when IconId.ico exists
		/// in the folder that the environment variable CALLBACKFS_ICONS names.
		/// </summary>
		public static int CbFsIconInstalled(char* IconId)
		{
			String folder = Environment.GetEnvironmentVariable("CALLBACKFS_ICONS");
			if (String.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, Text(IconId) + ".ico")))
				return Fail(2);
			return Ok();
		}

		public static int CbFsSetIcon(uint StorageId, char* IconId)
		{
			lock (mLock)
				if (!mStorages.ContainsKey(StorageId))
					return Fail(6);
			return CbFsIconInstalled(IconId);
		}

		public static int CbFsResetIcon(uint StorageId)
		{
			lock (mLock)
				return mStorages.ContainsKey(StorageId) ? Ok() : Fail(6);
		}

		/// <summary>
		/// Adds to or removes from a storage's granted or denied list, by name where Name is not
		/// null, else by ID.
		/// </summary>
		private static int ChangeProcessList(uint StorageId, bool Denied, bool Add, String Name, uint ProcessId)
		{
			lock (mLock)
			{
				Storage storage;
				if (!mStorages.TryGetValue(StorageId, out storage))
					return Fail(6);
				if (Name != null && Name.Length == 0)
					return Fail(87);
				ProcessList list = Denied ? storage.Denied : storage.Granted;
				bool changed = (Name == null)
					? (Add ? list.Ids.Add(ProcessId) : list.Ids.Remove(ProcessId))
					: (Add ? list.Names.Add(Name) : list.Names.Remove(Name));
				return (Add || changed) ? Ok() : Fail(2);
			}
		}

		public static int CbFsAddAccessGrantedProcessById(uint StorageId, uint ProcessId, int IncludeChildren, uint DesiredAccess)
		{
			return ChangeProcessList(StorageId, false, true, null, ProcessId);
		}

		public static int CbFsAddAccessGrantedProcessByName(uint StorageId, char* ProcessName, int IncludeChildren, uint DesiredAccess)
		{
			return ChangeProcessList(StorageId, false, true, Text(ProcessName), 0);
		}

		public static int CbFsAddAccessDeniedProcessById(uint StorageId, uint ProcessId, int IncludeChildren, uint DesiredAccess)
		{
			return ChangeProcessList(StorageId, true, true, null, ProcessId);
		}

		public static int CbFsAddAccessDeniedProcessByName(uint StorageId, char* ProcessName, int IncludeChildren, uint DesiredAccess)
		{
			return ChangeProcessList(StorageId, true, true, Text(ProcessName), 0);
		}

		public static int CbFsRemoveAccessGrantedProcessById(uint StorageId, uint ProcessId)
		{
			return ChangeProcessList(StorageId, false, false, null, ProcessId);
		}

		public static int CbFsRemoveAccessGrantedProcessByName(uint StorageId, char* ProcessName)
		{
			return ChangeProcessList(StorageId, false, false, Text(ProcessName), 0);
		}

		public static int CbFsRemoveAccessDeniedProcessById(uint StorageId, uint ProcessId)
		{
			return ChangeProcessList(StorageId, true, false, null, ProcessId);
		}

		public static int CbFsRemoveAccessDeniedProcessByName(uint StorageId, char* ProcessName)
		{
			return ChangeProcessList(StorageId, true, false, Text(ProcessName), 0);
		}

		/// <summary>
		/// '*' matches any run of characters and '?' exactly one.
		/// </summary>
		public static int CbFsIsMatchMask(char* Name, char* Mask, int CaseSensitive)
		{
			String name = Text(Name);
			String mask = Text(Mask);
			if (CaseSensitive == 0)
			{
				name = name.ToUpperInvariant();
				mask = mask.ToUpperInvariant();
			}
			int n = 0, m = 0, star = -1, starName = 0;
			while (n < name.Length)
			{
				if (m < mask.Length && mask[m] == '*')
				{
					star = m++;
					starName = n;
				}
				else if (m < mask.Length && (mask[m] == '?' || mask[m] == name[n]))
				{
					n++;
					m++;
				}
				else if (star >= 0)
				{
					// Let the last '*' take one more character and try again after it.
					m = star + 1;
					n = ++starName;
				}
				else
					return 0;
			}
			while (m < mask.Length && mask[m] == '*')
				m++;
			return (m == mask.Length) ? 1 : 0;
		}

		private static int CheckStorage(uint StorageId)
		{
			lock (mLock)
				return mStorages.ContainsKey(StorageId) ? Ok() : Fail(6);
		}

		public static int CbFsSetICacheMemoryCacheSize(long CacheSize)
		{
			return (CacheSize < 0) ? Fail(87) : Ok();
		}

		public static int CbFsSetICachePolicy(uint StorageId, uint Policy)
		{
			if (CheckStorage(StorageId) == 0)
				return 0;
			return (Policy == 1 || Policy == 2) ? Ok() : Fail(87);
		}

		public static int CbFsClearICachePolicy(uint StorageId, uint Policy)
		{
			return CbFsSetICachePolicy(StorageId, Policy);
		}

		public static int CbFsEnableProcessRestriction(uint StorageId, int Enable)
		{
			return CheckStorage(StorageId);
		}

		public static int CbFsDisableMetaDataCache(uint StorageId, int Disable)
		{
			return CheckStorage(StorageId);
		}

		public static int CbFsDisableICache(uint StorageId, int Disable)
		{
			return CheckStorage(StorageId);
		}

		public static int CbFsDisableNonexistentFilesCache(uint StorageId, int Disable)
		{
			return CheckStorage(StorageId);
		}

		public static int CbFsSetMaxFileSize(uint StorageId, long MaxFileSize)
		{
			if (CheckStorage(StorageId) == 0)
				return 0;
			return (MaxFileSize < 0) ? Fail(87) : Ok();
		}

		public static int CbFsNotifyChangeFileOutside(uint StorageId, char* FileName, uint Action, int Wait)
		{
			if (CheckStorage(StorageId) == 0)
				return 0;
			return (Text(FileName).Length == 0 || Action < 1 || Action > 5) ? Fail(87) : Ok();
		}

		public static int CbFsReleaseUnusedFiles(uint StorageId)
		{
			return CheckStorage(StorageId);
		}

		/// <summary>
		/// A null VCB has no request behind it, so there is no token.
		/// </summary>
		public static void* CbFsGetOriginatorToken(CBFS_VCB* Vcb)
		{
			if (Vcb == null)
			{
				Fail(87);
				return null;
			}
			Ok();
			return Vcb->OriginatorToken.ToPointer();
		}

		public static int CbFsResetTimeout(CBFS_VCB* Vcb, uint Timeout)
		{
			if (Vcb == null)
				return Fail(87);
			Vcb->Timeout = Timeout;
			return Ok();
		}

		/// <summary>
		/// Never shuts the machine down: refused as if the privilege were missing.
		/// </summary>
		public static int DsShutdownSystem(uint Timeout, int ForceAppsClosed, int RebootAfterShutdown)
		{
			return Fail(1314);
		}

		/// <summary>
		/// The stand-in issues no handles, so every handle is invalid.
		/// </summary>
		public static uint WaitForSingleObject(void* Handle, uint Milliseconds)
		{
			Fail(6);
			return 0xFFFFFFFF;
		}

		public static int CloseHandle(void* Handle)
		{
			return Fail(6);
		}
	}
}
