/*
 * Wraps a native callback file system library as a designer component. Settings and callback
 * delegates are kept in fields while no storage exists, and the setters for most of them call
 * CheckInactive so they cannot change under a live storage. mStorageID holds UInt32.MaxValue when
 * no storage exists; CheckActive, CheckInactive and GetStoragePresent all test that value, and
 * DeleteStorage puts it back. Operations on a live storage pass mStorageID or the mVCB pointer to
 * functions in Module1. Each string argument is copied into unmanaged memory, passed to the call,
 * and then freed, and the native error code is read before the buffer is freed.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;

namespace CallbackFS
{
	[ToolboxBitmap(typeof(CallbackFileSystem))]
	[ToolboxItem(true)]
	public partial class CallbackFileSystem : Component
	{
		public const short MAX_SHORT_NAME_LENGTH = 12;
		/// <summary>
		/// The FileSystemName setter checks against this limit: a name longer than 10 characters is
		/// rejected with code 87.
		/// </summary>
		public const short MAX_FILE_SYSTEM_NAME_LENGTH = 10;
		/// <summary>
		/// These characteristic values are separate bits, so they can be ORed into
		/// StorageCharacteristics; the constructor starts with scRemovableMedia alone.
		/// </summary>
		public const uint scFloppyDiskette = 0x1;
		public const uint scReadOnlyDevice = 0x2;
		public const uint scWriteOnceMedia = 0x8;
		public const uint scRemovableMedia = 0x10;
		public const uint scAutoCreateDriveLetter = 0x00002000;
		public const uint scShowInEjectionTray = 0x00004000;
		public const uint scAllowEjection = 0x00008000;
		/// <summary>
		/// Module flags and symlink flags are separate sets that reuse the same bit values (both
		/// have 0x00010000), so a value from one set must not be read as the other.
		/// </summary>
		public const uint CBFS_MODULE_DRIVER = 0x00000002;
		public const uint CBFS_MODULE_NET_REDIRECTOR_DLL = 0x00010000;
		public const uint CBFS_MODULE_MOUNT_NOTIFIER_DLL = 0x00020000;
		public const uint CBFS_SYMLINK_SIMPLE = 0x00010000;
		public const uint CBFS_SYMLINK_MOUNT_MANAGER = 0x00020000;
		public const uint CBFS_SYMLINK_NETWORK = 0x00040000;
		public const uint CBFS_SYMLINK_LOCAL = 0x10000000;
		/// <summary>
		/// The CBFS_SYMLINK_NETWORK_* options use low bits that do not overlap the CBFS_SYMLINK_*
		/// kinds above, so one value can hold a kind plus these options.
		/// </summary>
		public const uint CBFS_SYMLINK_NETWORK_ALLOW_MAP_AS_DRIVE = 0x00000001;
		public const uint CBFS_SYMLINK_NETWORK_HIDDEN_SHARE = 0x00000002;
		public const uint CBFS_SYMLINK_NETWORK_READ_NETWORK_ACCESS = 0x00000004;
		public const uint CBFS_SYMLINK_NETWORK_WRITE_NETWORK_ACCESS = 0x00000008;

		/// <summary>
		/// Static, so it is shared by every instance; only Initialize sets it, and only after the
		/// native call succeeds.
		/// </summary>
		static bool mInitialized = false;
		/// <summary>
		/// Static and shared by every instance; SetRegistrationKey replaces it without any check.
		/// </summary>
		private static string mLicenseKey = String.Empty;

		private Guid mStorageGuid;
		/// <summary>
		/// UInt32.MaxValue means no storage exists; every active/inactive check in this class
		/// compares against that value.
		/// </summary>
		private uint mStorageID;
        private CbFsStorageType mStorageType;
		private int mStorageCharacteristics;
		private bool mSerializeCallbacks;
		/// <summary>
		/// A raw native pointer set through the VCB property and cast to CBFS_VCB* by
		/// GetOriginatorToken and ResetTimeout; it starts as IntPtr.Zero.
		/// </summary>
		private IntPtr mVCB;
		/// <summary>
		/// Both counts are 0 by default and after SerializeCallbacks is set to false, and 1 after
		/// it is set to true.
		/// </summary>
		private uint mMinWorkerThreadCount;
		private uint mMaxWorkerThreadCount;
		private bool mCallAllOpenCloseCallbacks;
		private bool mProcessRestrictions;
		private bool mShortFileNameSupport;
		private uint mMaxFileNameLength;
		private uint mMaxFilePathLength;
		private uint mSectorSize;
		/// <summary>
		/// A value of 0 means "use the sector size", which the ClusterSize getter returns in that
		/// case.
		/// </summary>
		private uint mClusterSize;
		private uint mMaxReadWriteBlockSize;
		object mTag;
		/// <summary>
		/// A native event handle. DeleteStorage polls it, closes it, and sets it back to null.
		/// </summary>
		unsafe void* mStorageDestroyedEvent;
		private bool mMetaDataCacheEnabled;
		private bool mFileCacheEnabled;
		private bool mNonexistentFilesCacheEnabled;
		private bool mUseFileCreationFlags;
		private bool mAllowParallelProcessing;
		private bool mCaseSensitiveFileNames;
		private String mFileSystemName;
		private long mMaxFileSize;

		/// <summary>
		/// Callback delegates, all null at construction. Each is replaced through its property,
		/// which refuses the change while a storage is active, except the storage-ejected callback.
		/// </summary>
		private CbFsMountEvent mOnMount;
		private CbFsUnmountEvent mOnUnmount;
		private CbFsGetVolumeSizeEvent mOnGetVolumeSize;
		private CbFsGetVolumeLabelEvent mOnGetVolumeLabel;
		private CbFsSetVolumeLabelEvent mOnSetVolumeLabel;
		private CbFsGetVolumeIdEvent mOnGetVolumeId;
		private CbFsCreateFileEvent mOnCreateFile;
		private CbFsOpenFileEvent mOnOpenFile;
		private CbFsCleanupFileEvent mOnCleanupFile;
		private CbFsCloseFileEvent mOnCloseFile;
		private CbFsGetFileInfoEvent mOnGetFileInfo;
		private CbFsEnumerateDirectoryEvent mOnEnumerateDirectory;
		private CbFsSetAllocationSizeEvent mOnSetAllocationSize;
		private CbFsSetEndOfFileEvent mOnSetEndOfFile;
		private CbFsSetFileAttributesEvent mOnSetFileAttributes;
		private CbFsCanFileBeDeletedEvent mOnCanFileBeDeleted;
		private CbFsDeleteFileEvent mOnDeleteFile;
		private CbFsRenameOrMoveFileEvent mOnRenameOrMoveFile;
		private CbFsReadFileEvent mOnReadFile;
		private CbFsWriteFileEvent mOnWriteFile;
		private CbFsCloseDirectoryEnumerationEvent mOnCloseDirectoryEnumeration;
		private CbFsCloseNamedStreamsEnumerationEvent mOnCloseNamedStreamsEnumeration;
		private CbFsIsDirectoryEmptyEvent mOnIsDirectoryEmpty;
		private CbFsEnumerateNamedStreamsEvent mOnEnumerateNamedStreams;
		private CbFsSetFileSecurityEvent mOnSetFileSecurity;
		private CbFsGetFileSecurityEvent mOnGetFileSecurity;
		private CbFsGetFileNameByFileIdEvent mOnGetFileNameByFileId;
		private CbFsFlushFileEvent mOnFlushFile;
		private CbFsStorageEjectedEvent mOnStorageDestroyed;
		private CbFsSetValidDataLengthEvent mOnSetValidDataLength;

		#region ** properties setters

		/// <summary>
		/// Every setter in this region except SetOnStorageEjected calls CheckInactive first, so an
		/// assignment while a storage exists throws errStorageIsActive and leaves the old delegate
		/// in place.
		/// </summary>
		private void SetOnIsDirectoryEmpty(CbFsIsDirectoryEmptyEvent Value)
		{
			CheckInactive();
			mOnIsDirectoryEmpty = Value;
		}

		private void SetOnEnumerateNamedStreams(CbFsEnumerateNamedStreamsEvent Value)
		{
			CheckInactive();
			mOnEnumerateNamedStreams = Value;
		}

		private void SetOnSetSecurity(CbFsSetFileSecurityEvent Value)
		{
			CheckInactive();
			mOnSetFileSecurity = Value;
		}

		private void SetOnGetSecurity(CbFsGetFileSecurityEvent Value)
		{
			CheckInactive();
			mOnGetFileSecurity = Value;
		}

		private void SetOnCanFileBeDeleted(CbFsCanFileBeDeletedEvent Value)
		{
			CheckInactive();
			mOnCanFileBeDeleted = Value;
		}

		private void SetOnCloseDirectoryEnumeration(CbFsCloseDirectoryEnumerationEvent Value)
		{
			CheckInactive();
			mOnCloseDirectoryEnumeration = Value;
		}

		private void SetOnCloseNamedStreamsEnumeration(CbFsCloseNamedStreamsEnumerationEvent Value)
		{
			CheckInactive();
			mOnCloseNamedStreamsEnumeration = Value;
		}

		private void SetOnCleanupFile(CbFsCleanupFileEvent Value)
		{
			CheckInactive();
			mOnCleanupFile = Value;
		}

		private void SetOnCloseFile(CbFsCloseFileEvent Value)
		{
			CheckInactive();
			mOnCloseFile = Value;
		}

		private void SetOnCreateFile(CbFsCreateFileEvent Value)
		{
			CheckInactive();
			mOnCreateFile = Value;
		}

		private void SetOnDeleteFile(CbFsDeleteFileEvent Value)
		{
			CheckInactive();
			mOnDeleteFile = Value;
		}

		private void SetOnEnumerateDirectory(CbFsEnumerateDirectoryEvent Value)
		{
			CheckInactive();
			mOnEnumerateDirectory = Value;
		}

		private void SetOnRead(CbFsReadFileEvent Value)
		{
			CheckInactive();
			mOnReadFile = Value;
		}

		private void SetOnWrite(CbFsWriteFileEvent Value)
		{
			CheckInactive();
			mOnWriteFile = Value;
		}

		private void SetOnGetFileInfo(CbFsGetFileInfoEvent Value)
		{
			CheckInactive();
			mOnGetFileInfo = Value;
		}

		private void SetOnGetVolumeId(CbFsGetVolumeIdEvent Value)
		{
			CheckInactive();
			mOnGetVolumeId = Value;
		}

		private void SetOnGetVolumeLabel(CbFsGetVolumeLabelEvent Value)
		{
			CheckInactive();
			mOnGetVolumeLabel = Value;
		}

		private void SetOnGetVolumeSize(CbFsGetVolumeSizeEvent Value)
		{
			CheckInactive();
			mOnGetVolumeSize = Value;
		}

		private void SetOnMount(CbFsMountEvent Value)
		{
			CheckInactive();
			mOnMount = Value;
		}

		private void SetOnOpenFile(CbFsOpenFileEvent Value)
		{
			CheckInactive();
			mOnOpenFile = Value;
		}

		private void SetOnRenameOrMoveFile(CbFsRenameOrMoveFileEvent Value)
		{
			CheckInactive();
			mOnRenameOrMoveFile = Value;
		}

		private void SetOnSetFileAttributes(CbFsSetFileAttributesEvent Value)
		{
			CheckInactive();
			mOnSetFileAttributes = Value;
		}

		private void SetOnSetAllocationSize(CbFsSetAllocationSizeEvent Value)
		{
			CheckInactive();
			mOnSetAllocationSize = Value;
		}

		private void SetOnSetEndOfFile(CbFsSetEndOfFileEvent Value)
		{
			CheckInactive();
			mOnSetEndOfFile = Value;
		}

		private void SetOnSetVolumeLabel(CbFsSetVolumeLabelEvent Value)
		{
			CheckInactive();
			mOnSetVolumeLabel = Value;
		}

		private void SetOnUnmount(CbFsUnmountEvent Value)
		{
			CheckInactive();
			mOnUnmount = Value;
		}

		private void SetOnGetFileNameByFileId(CbFsGetFileNameByFileIdEvent Value)
		{
			CheckInactive();
			mOnGetFileNameByFileId = Value;
		}

		private void SetOnFlushFile(CbFsFlushFileEvent Value)
		{
			CheckInactive();
			mOnFlushFile = Value;
		}

		/// <summary>
		/// This setter has no CheckInactive, so OnStorageEjected can be replaced even while a
		/// storage exists.
		/// </summary>
		private void SetOnStorageEjected(CbFsStorageEjectedEvent Value)
		{
			mOnStorageDestroyed = Value;
		}

		private void SetOnSetValidDataLength(CbFsSetValidDataLengthEvent Value)
		{
			CheckInactive();
			mOnSetValidDataLength = Value;
		}

		/// <summary>
		/// The value is stored as a raw int with no check on which bits are set.
		/// </summary>
		private void SetStorageCharacteristics(int Value)
		{
			CheckInactive();
			mStorageCharacteristics = Value;
		}

		private void SetStorageType(CbFsStorageType Value)
		{
			CheckInactive();
			mStorageType = Value;
		}
		#endregion

		[return: MarshalAs(UnmanagedType.U1)]
		private bool GetStoragePresent()
		{
			return (UInt32.MaxValue != mStorageID);
		}

		/// <summary>
		/// Used before operations that need a live storage ID; throws errStorageNotActive while
		/// mStorageID is UInt32.MaxValue.
		/// </summary>
		protected void CheckActive()
		{
			if (UInt32.MaxValue == mStorageID)
				throw new ECBFSError(ECBFSError.errStorageNotActive);
		}

		/// <summary>
		/// Keeps configuration fixed once a storage exists: throws errStorageIsActive as soon as
		/// mStorageID holds a real ID.
		/// </summary>
		protected void CheckInactive()
		{
			if (UInt32.MaxValue != mStorageID)
				throw new ECBFSError(ECBFSError.errStorageIsActive);
		}

		public unsafe CallbackFileSystem()
		{
			mStorageGuid = System.Guid.Empty;
			// The constructor starts with no storage, so all the CheckInactive-guarded setters can
			// be used right after construction.
			mStorageID = UInt32.MaxValue;
			mStorageType = CbFsStorageType.stDisk;
			// A new component starts out as removable media.
			mStorageCharacteristics = (int)scRemovableMedia;
			mSerializeCallbacks = false;
			mVCB = IntPtr.Zero;
			mMinWorkerThreadCount = 0;
			mMaxWorkerThreadCount = 0;
			mCallAllOpenCloseCallbacks = false;
			mProcessRestrictions = false;
			mShortFileNameSupport = false;
			// The defaults are a 260-character name limit, a 32767-character path limit and
			// 512-byte sectors.
			mMaxFileNameLength = 260;
			mMaxFilePathLength = 32767;
			mSectorSize = 512;
			// 0 makes the ClusterSize getter report the sector size, 512 here, until a cluster
			// size is set.
			mClusterSize = 0;
			// UInt32.MaxValue is stored as the block-size limit.
			mMaxReadWriteBlockSize = UInt32.MaxValue;
			mTag = null;
			mStorageDestroyedEvent = null;
			// Metadata and file caching start enabled and the nonexistent-files cache starts
			// disabled. Those setters can toggle them later, including while a storage is active.
			mMetaDataCacheEnabled = true;
			mFileCacheEnabled = true;
			mNonexistentFilesCacheEnabled = false;
			mUseFileCreationFlags = false;
			mAllowParallelProcessing = false;
			mCaseSensitiveFileNames = false;
			mFileSystemName = String.Empty;
			mMaxFileSize = 0;

			// success becomes true only after every assignment in the try block has run. If any
			// step throws first, the finally block disposes the base component before the
			// exception leaves the constructor.
			bool success = false;
 			try
 			{
				mOnMount = null;
				mOnUnmount = null;
				mOnGetVolumeSize = null;
				mOnGetVolumeLabel = null;
				mOnSetVolumeLabel = null;
				mOnGetVolumeId = null;
				mOnCreateFile = null;
				mOnOpenFile = null;
				mOnCleanupFile = null;
				mOnCloseFile = null;
				mOnGetFileInfo = null;
				mOnEnumerateDirectory = null;
				mOnSetAllocationSize = null;
				mOnSetEndOfFile = null;
				mOnSetFileAttributes = null;
				mOnCanFileBeDeleted = null;
				mOnDeleteFile = null;
				mOnRenameOrMoveFile = null;
				mOnReadFile = null;
				mOnWriteFile = null;
				mOnCloseDirectoryEnumeration = null;
				mOnCloseNamedStreamsEnumeration = null;
				mOnIsDirectoryEmpty = null;
				mOnEnumerateNamedStreams = null;
				mOnSetFileSecurity = null;
				mOnGetFileSecurity = null;
				mOnGetFileNameByFileId = null;
				mOnFlushFile = null;
 				mOnStorageDestroyed = null;
				mOnSetValidDataLength = null;
 				success = true;
 			}
			finally
			{
				if (!success)
					base.Dispose(true);
			}
		}

        public static void SetRegistrationKey(String key)
	    {
            // Applies to every instance.
            mLicenseKey = key;
	    }
		
        /// <summary>
        /// Converts ProductName to an ANSI buffer and calls CbFsInitialize. The last error is read
        /// before the buffer is freed, so the thrown code comes from the native call. On a zero
        /// return it throws, and mInitialized stays false.
        /// </summary>
        public static void Initialize(String ProductName)
		{
            IntPtr tmpPtr = Marshal.StringToHGlobalAnsi(ProductName);
			unsafe
			{
               sbyte* ptrProductName = (sbyte*)tmpPtr.ToPointer();
               int retval = Module1.CbFsInitialize(ptrProductName);
                UInt32 le = Module1.GetLastError();
                Marshal.FreeHGlobal((IntPtr)ptrProductName);
                if (retval == 0)
                    throw new ECBFSError(le);
			}
			mInitialized = true;
		}

		/// <summary>
		/// Requires a live storage. The icon ID is passed as a UTF-16 buffer, and a zero return
		/// throws with the captured error code.
		/// </summary>
		public void SetIcon(String IconId)
		{
			CheckActive();
			unsafe
			{
                IntPtr tmpPtr = Marshal.StringToHGlobalUni(IconId);
                char* ptrIconName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsSetIcon(mStorageID, ptrIconName);
				UInt32 le = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)ptrIconName);
				if (retval == 0)
					throw new ECBFSError(le);
			}
		}

		/// <summary>
		/// Requires a live storage; a zero return throws with the native error code.
		/// </summary>
		public void ResetIcon()
		{
			CheckActive();
			int retval = Module1.CbFsResetIcon(mStorageID);
            uint le = Module1.GetLastError();
            if (retval == 0)
				throw new ECBFSError(le);
		}

		/// <summary>
		/// Needs no storage and never throws on a native failure: any nonzero native result becomes
		/// true and zero becomes false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool IconInstalled(String IconId)
		{
			unsafe
			{
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(IconId);
				char* ptrIconName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsIconInstalled(ptrIconName);
				Marshal.FreeHGlobal((IntPtr)ptrIconName);
				return (retval != 0);
			}
		}

		/// <summary>
		/// Does nothing when no storage exists. Without ForceUnmount, any remaining mounting point
		/// makes it throw code 5 before anything is changed. Otherwise it deletes each mounting
		/// point, deregisters callbacks and destroys the storage. If destruction fails it throws
		/// and mStorageID keeps its ID, so the storage still counts as active.
		/// </summary>
		public unsafe void DeleteStorage([MarshalAs(UnmanagedType.U1)] bool ForceUnmount)
		{
			if (mStorageID != UInt32.MaxValue)
			{
				int MountingPointCount = GetMountingPointCount();
				if (!ForceUnmount && MountingPointCount != 0)
				{
					throw new ECBFSError(5);
				}

				// Walks from the last index down so each removal leaves the lower, unvisited
				// indexes where they were. With 3 points it deletes index 2, then 1, then 0.
				for (int i = MountingPointCount - 1; i >= 0; --i)
				{
					DeleteMountingPoint(i);
				}
				
				// The return value is not checked here, so a failed deregistration does not stop
				// the teardown.
				Module1.CbFsDeregisterCallback(mStorageID, (ForceUnmount ? 1: 0)); 
				// A zero-timeout wait returning 0 means the destroyed event is already signaled.
				// In that case only the handle is closed and CbFsDestroyStorage is not called.
				if (mStorageDestroyedEvent != null && 0 == Module1.WaitForSingleObject(mStorageDestroyedEvent, 0))
				{
					Module1.CloseHandle(mStorageDestroyedEvent);
					mStorageDestroyedEvent = null;
				}
				else
				{
					// The destroyed notification is removed before the explicit destroy call.
					Module1.CbFsUnsetStorageDestroyedNotification(mStorageID); 
 					if (Module1.CbFsDestroyStorage(mStorageID) == 0)
					{
						uint error = Module1.GetLastError();
						throw new ECBFSError(error);
					}
					if (mStorageDestroyedEvent != null)
					{
						Module1.CloseHandle(mStorageDestroyedEvent);
						mStorageDestroyedEvent = null;
					}
				}
				// Reset last, so the instance becomes inactive only after every earlier step has
				// succeeded.
				mStorageID = UInt32.MaxValue;
			}
		}

		/// <summary>
		/// Not forced, so it throws code 5 while any mounting point exists.
		/// </summary>
		public void DeleteStorage()
		{
			DeleteStorage(false);
		}

		/// <summary>
		/// Deregisters callbacks with the given force flag and throws on a zero return. mStorageID
		/// is left unchanged, so the storage still counts as present and active afterwards.
		/// </summary>
		public void UnmountMedia([MarshalAs(UnmanagedType.U1)] bool ForceUnmount)
		{
			if (Module1.CbFsDeregisterCallback(mStorageID, ForceUnmount ? 1 : 0) == 0)
			{
				uint error = Module1.GetLastError();
				throw new ECBFSError(error);
			}
		}

		/// <summary>
		/// Same as the forced overload called with false.
		/// </summary>
		public void UnmountMedia()
		{
			if (Module1.CbFsDeregisterCallback(mStorageID, 0) == 0)
			{
				uint error = Module1.GetLastError();
				throw new ECBFSError(error);
			}
		}

		/// <summary>
		/// Requires a live storage. It creates a simple symbolic link named by MountingPoint and
		/// throws the native error code if that fails.
		/// </summary>
		public void AddMountingPoint(String MountingPoint)
		{
			unsafe
			{
				char* MountPoint = null;

				CheckActive();
 
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(MountingPoint);
				MountPoint = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsCreateSimpleSymLink(mStorageID, MountPoint);
 				uint le = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)MountPoint);
				if (retval == 0)
					throw new ECBFSError(le);
			}
		}

		/// <summary>
		/// Resolves the index to the mounting point's name, symlink flags and LUID, then calls the
		/// overload that takes those three values.
		/// </summary>
		public void DeleteMountingPoint(Int32 Index)
		{
			UInt32 SymLinkFlags;
			LUID Luid;
			String MountingPoint;
			GetMountingPoint(Index, out MountingPoint, out SymLinkFlags, out Luid);
			DeleteMountingPoint(MountingPoint, SymLinkFlags, Luid);
		}

		/// <summary>
		/// Static and needs no storage; a nonzero native result becomes true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool IsCBFSVolume(String VolumePath)
		{
			unsafe
			{
				char* Volume = null;

				IntPtr tmpPtr = Marshal.StringToHGlobalUni(VolumePath);
				Volume = (char*)tmpPtr.ToPointer();
				bool retval = (Module1.CbFsIsCallbackFsVolume(Volume) != 0);
				Marshal.FreeHGlobal((IntPtr)Volume);
				return retval;
			}
		}

		/// <summary>
		/// The timeout is cast to uint, so a negative value wraps around: -1 becomes 4294967295.
		/// The result is true for any nonzero native return.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool ShutdownSystem(int dwTimeout, [MarshalAs(UnmanagedType.U1)] bool bForceAppsClosed, [MarshalAs(UnmanagedType.U1)] bool bRebootAfterShutdown)
		{
			return (Module1.DsShutdownSystem((uint)dwTimeout, bForceAppsClosed ? 1 : 0, bRebootAfterShutdown ? 1 : 0) != 0);
		}

		/// <summary>
		/// Uses the stored mVCB pointer, not mStorageID, and makes no active check before using it.
		/// </summary>
		unsafe
		public IntPtr GetOriginatorToken()
		{
			return (IntPtr)Module1.CbFsGetOriginatorToken((CBFS_VCB *)mVCB.ToPointer());
		}

		/// <summary>
		/// Returns true only when the native call returns exactly 1, unlike most wrappers here,
		/// which treat any nonzero value as success.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool ReleaseUnusedFiles()
		{
			CheckActive();
			return (Module1.CbFsReleaseUnusedFiles(mStorageID) == 1);
		}

		/// <summary>
		/// Requires a live storage but passes mVCB, not mStorageID. Timeout is cast to uint, so a
		/// negative value wraps around.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe
		public bool ResetTimeout(int Timeout)
		{
			CheckActive();
			return (Module1.CbFsResetTimeout((CBFS_VCB*)mVCB.ToPointer(), (uint)Timeout) != 0);
  		}

		/// <summary>
		/// Requires a live storage. Action is passed as its numeric enum value, and a native
		/// failure returns false rather than throwing.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool NotifyDirectoryChange(String FileName, CbFsNotifyFileAction Action, [MarshalAs(UnmanagedType.U1)] bool Wait)
		{
			CheckActive();
			unsafe
			{
				char* nativeFileName = null;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(FileName);
				nativeFileName = (char*)tmpPtr.ToPointer();
				bool retval = (Module1.CbFsNotifyChangeFileOutside(mStorageID, nativeFileName, (uint)Action, Wait ? 1 : 0) != 0);
 				Marshal.FreeHGlobal((IntPtr)nativeFileName);
				return retval;
			}
		}

		/// <summary>
		/// Returns the last error the native side recorded for the calling thread; read it straight
		/// after the call it belongs to.
		/// </summary>
		public static uint GetLastWin32Error()
		{
			return Module1.GetLastError();
		}

		/// <summary>
		/// A non-empty ProcessName together with a nonzero ProcessId throws code 87. A nonzero
		/// ProcessId selects the lookup by ID. With ProcessId 0 the name is used, even an empty
		/// one, and the native call decides. The storage ID is passed without an active check.
		/// </summary>
		unsafe
		public void AddGrantedProcess(String ProcessName, Int32 ProcessId, [MarshalAs(UnmanagedType.U1)] bool IncludeChildren, CbFsDesiredAccess DesiredAccess)
		{
			if (String.Compare(ProcessName, String.Empty) != 0 && ProcessId != 0)
				throw new ECBFSError(87);
			uint error;
			if (ProcessId != 0)
			{
				if (Module1.CbFsAddAccessGrantedProcessById(mStorageID, (uint)ProcessId, IncludeChildren ? 1 : 0, (uint)DesiredAccess) == 0)
				{
					error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
			}
			else
			{
				char* nativeProcessName = null;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(ProcessName);
				nativeProcessName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsAddAccessGrantedProcessByName(mStorageID, nativeProcessName, IncludeChildren ? 1 : 0, (uint)DesiredAccess);
				error = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)nativeProcessName);
				if (retval == 0)
				{
					throw new ECBFSError(error);
				}
			}
		}

		/// <summary>
		/// Follows the same name-or-ID rules as AddGrantedProcess, but adds to the denied list.
		/// </summary>
		unsafe
		public void AddDeniedProcess(String ProcessName, Int32 ProcessId, [MarshalAs(UnmanagedType.U1)] bool IncludeChildren, CbFsDesiredAccess DesiredAccess)
		{
			if (String.Compare(ProcessName, String.Empty) != 0 && ProcessId != 0)
				throw new ECBFSError(87);
			uint error;
			if (ProcessId != 0)
			{
				if (Module1.CbFsAddAccessDeniedProcessById(mStorageID, (uint)ProcessId, IncludeChildren ? 1 : 0, (uint)DesiredAccess) == 0)
				{
					error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
			}
			else
			{
				char* nativeProcessName = null;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(ProcessName);
                nativeProcessName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsAddAccessDeniedProcessByName(mStorageID, nativeProcessName, IncludeChildren ? 1 : 0, (uint)DesiredAccess);
				error = Module1.GetLastError();
                Marshal.FreeHGlobal((IntPtr)nativeProcessName);
				if (retval == 0)
				{
					throw new ECBFSError(error);
				}
 			}
		}

		/// <summary>
		/// Same name-or-ID rules as AddGrantedProcess: a nonzero ProcessId removes by ID, otherwise
		/// removal is by name.
		/// </summary>
		unsafe
		public void DeleteGrantedProcess(String ProcessName, Int32 ProcessId)
		{
			if (String.Compare(ProcessName, String.Empty) != 0 && ProcessId != 0)
				throw new ECBFSError(87);
			uint error;
			if (ProcessId != 0)
			{
				if (Module1.CbFsRemoveAccessGrantedProcessById(mStorageID, (uint)ProcessId) == 0)
				{
					error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
			}
			else
			{
				char* nativeProcessName = null;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(ProcessName);
				nativeProcessName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsRemoveAccessGrantedProcessByName(mStorageID, nativeProcessName);
				error = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)nativeProcessName);
				if (retval == 0)
					throw new ECBFSError(error);
			}
		}

		/// <summary>
		/// Same name-or-ID rules, applied to the denied list.
		/// </summary>
		unsafe
		public void DeleteDeniedProcess(String ProcessName, Int32 ProcessId)
		{
			if (String.Compare(ProcessName, String.Empty) != 0 && ProcessId != 0)
				throw new ECBFSError(87);
			uint error;
			if (ProcessId != 0)
			{
				if (Module1.CbFsRemoveAccessDeniedProcessById(mStorageID, (uint)ProcessId) == 0)
				{
					error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
			}
			else
			{
				char* nativeProcessName = null;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(ProcessName);
				nativeProcessName = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsRemoveAccessDeniedProcessByName(mStorageID, nativeProcessName);
				error = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)nativeProcessName);
				if (retval == 0)
					throw new ECBFSError(error);
			}
		}

		/// <summary>
		/// Needs no storage. Both strings are copied into unmanaged buffers and both buffers are
		/// freed after the native match.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		unsafe
		public bool IsMatchMask(String Name, String Mask, [MarshalAs(UnmanagedType.U1)] bool CaseSensitive)
		{
			char* ptrName = null;
			char* ptrMask = null;
			IntPtr nameTmpPtr = Marshal.StringToHGlobalUni(Name);
			ptrName = (char*)nameTmpPtr.ToPointer();
			IntPtr maskTmpPtr = Marshal.StringToHGlobalUni(Mask);
			ptrMask = (char*)maskTmpPtr.ToPointer();
			bool retVal = (Module1.CbFsIsMatchMask(ptrName, ptrMask, CaseSensitive ? 1 : 0) != 0);
			Marshal.FreeHGlobal((IntPtr)ptrName);
			Marshal.FreeHGlobal((IntPtr)ptrMask);
			return retVal;
		}

		/// <summary>
		/// Write-only. While the file cache is enabled and a storage is active, it throws code 5.
		/// With the cache disabled the size can be set even while active. The native call takes no
		/// storage ID.
		/// </summary>
		public long CacheSize
		{
			set
			{
				if (FileCacheEnabled)
				{
					if (GetActive())
						throw new ECBFSError("File cache is active!", 5);
					else
						CheckInactive();
				}
				if (0 == Module1.CbFsSetICacheMemoryCacheSize(value))
				{
					uint error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
			}
		}

		/// <summary>
		/// Write-only and requires a live storage. true sets native policy flag 1 and false clears
		/// it; a zero return throws.
		/// </summary>
		public bool CachePolicyPurgeOnClose
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				int retval = 0;
				CheckActive();
				if (value)
					retval = Module1.CbFsSetICachePolicy(mStorageID, 1);
				else
					retval = Module1.CbFsClearICachePolicy(mStorageID, 1);
				uint le = Module1.GetLastError();
				if (retval == 0)
					throw new ECBFSError(le);
			}
		}

		/// <summary>
		/// The same pattern as CachePolicyPurgeOnClose, applied to native policy flag 2.
		/// </summary>
		public bool CachePolicyWriteThrough
		{
			[param: MarshalAs(UnmanagedType.U1)]
            set
			{
				int retval = 0;
				CheckActive();
				if (value)
					retval = Module1.CbFsSetICachePolicy(mStorageID, 2);
				else
					retval = Module1.CbFsClearICachePolicy(mStorageID, 2);
				uint le = Module1.GetLastError();
				if (retval == 0)
					throw new ECBFSError(le);
			}
		}

		#region ** properties getters/setters
		[Browsable(false)]
		public bool Active { [return: MarshalAs(UnmanagedType.U1)] get { return GetActive(); } }

		[Browsable(false)]
		public int MountingPointCount { get { return GetMountingPointCount(); } }

		public CbFsStorageType StorageType
		{
			get { return mStorageType; }
			set { SetStorageType(value); }
		}

		[Browsable(false)]
		public bool StoragePresent { [return: MarshalAs(UnmanagedType.U1)] get { return GetStoragePresent(); } }

		public int StorageCharacteristics
		{
			get { return mStorageCharacteristics; }
			set { SetStorageCharacteristics(value); }
		}

		/// <summary>
		/// Setting true forces both worker thread counts to 1. Setting false resets both to 0,
		/// which discards any counts set earlier, so set this before MinWorkerThreadCount or
		/// MaxWorkerThreadCount.
		/// </summary>
		public bool SerializeCallbacks
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mSerializeCallbacks;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				if (value)
				{
					mMaxWorkerThreadCount = 1;
					mMinWorkerThreadCount = 1;
				}
				else
				{
					mMaxWorkerThreadCount = 0;
					mMinWorkerThreadCount = 0;
				}
				mSerializeCallbacks = value;
			}
		}

		/// <summary>
		/// Write-only and unchecked: the pointer is stored as given and used later by
		/// GetOriginatorToken and ResetTimeout.
		/// </summary>
		public IntPtr VCB
		{
			set
			{
				mVCB = value;
 			}
 		}

		/// <summary>
		/// Write-only and allowed only while inactive. It is not compared with
		/// MaxWorkerThreadCount.
		/// </summary>
		public UInt32 MinWorkerThreadCount
		{
			set
			{
				CheckInactive();
				mMinWorkerThreadCount = value;
			}
		}

		public UInt32 MaxWorkerThreadCount
		{
			set
			{
				CheckInactive();
				mMaxWorkerThreadCount = value;
			}
		}

		/// <summary>
		/// The field is updated first, and the native call happens only while active. If that call
		/// fails, the exception is thrown but the field already holds the new value.
		/// </summary>
		public bool ProcessRestrictionsEnabled
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				mProcessRestrictions = value;
				if (Active)
					if (Module1.CbFsEnableProcessRestriction(mStorageID, value ? 1 : 0) == 0)
					{
						uint le = Module1.GetLastError();
						throw new ECBFSError(le);
                    }
            }
		}

		public bool CallAllOpenCloseCallbacks
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mCallAllOpenCloseCallbacks;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				mCallAllOpenCloseCallbacks = value;
			}
        }

		/// <summary>
		/// Allowed only while inactive; the value is not range-checked.
		/// </summary>
		public UInt32 MaxFileNameLength
		{
			get
			{
				return mMaxFileNameLength;
			}
			set
			{
				CheckInactive();
				mMaxFileNameLength = value;
			}
		}

		public UInt32 MaxFilePathLength
		{
			get
			{
				return mMaxFilePathLength;
			}
			set
			{
				CheckInactive();
				mMaxFilePathLength = value;
			}
		}

		/// <summary>
		/// Accepts only multiples of 512 from 512 to 4096: 2048 passes, while 1000 and 8192 throw
		/// ArgumentException. ClusterSize is not re-checked here, so set SectorSize before
		/// ClusterSize.
		/// </summary>
		public uint SectorSize
		{
			get
			{
				return mSectorSize;
			}
			set
			{
				CheckInactive();
				if (value < 512 || value > 4096 || value % 512 != 0)
					throw new ArgumentException();
				mSectorSize = value;
			}
		}

		/// <summary>
		/// A value of 0 makes the getter follow SectorSize. Any other value must be a multiple of
		/// the current sector size: with 512-byte sectors, 4096 passes and 1000 throws.
		/// </summary>
		public uint ClusterSize
		{
			get
			{
				return (mClusterSize == 0) ? mSectorSize : mClusterSize;
			}
			set
			{
				CheckInactive();
				if (value != 0 && value % mSectorSize != 0)
					throw new ArgumentException();
				mClusterSize = value;
			}
		}

		/// <summary>
		/// Allowed only while inactive and not range-checked; the default is UInt32.MaxValue.
		/// </summary>
		public UInt32 MaxReadWriteBlockSize
		{
			get
			{
				return mMaxReadWriteBlockSize;
			}
			set
			{
				CheckInactive();
				mMaxReadWriteBlockSize = value;
			}
		}

		public bool ShortFileNameSupport
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mShortFileNameSupport;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				mShortFileNameSupport = value;
			}
		}

		public bool UseFileCreationFlags
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mUseFileCreationFlags;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				mUseFileCreationFlags = value;
			}
		}

		public bool ParallelProcessingAllowed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mAllowParallelProcessing;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				mAllowParallelProcessing = value;
			}
		}

		public bool CaseSensitiveFileNames
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mCaseSensitiveFileNames;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				CheckInactive();
				mCaseSensitiveFileNames = value;
			}
		}

		/// <summary>
		/// While active, the native call takes the inverse flag (enabling passes 0, disabling
		/// passes 1). The field changes only after that call succeeds. While inactive, the value is
		/// just stored.
		/// </summary>
		public bool MetaDataCacheEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mMetaDataCacheEnabled;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
                int retval = 1;
                if (Active)
                    retval = Module1.CbFsDisableMetaDataCache(mStorageID, (value ? 0 : 1));
                if (retval == 0)
                {
                    uint error = Module1.GetLastError();
                    throw new ECBFSError(error);
                }
                mMetaDataCacheEnabled = value;
            }
		}

		/// <summary>
		/// Works like MetaDataCacheEnabled: while active, CbFsDisableICache gets the inverse flag
		/// and the field is updated only after success.
		/// </summary>
		public bool FileCacheEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mFileCacheEnabled;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				int retval = 1;
				if (Active)
					retval = Module1.CbFsDisableICache(mStorageID, (value ? 0 : 1));
				if (retval == 0)
				{
					uint error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
				mFileCacheEnabled = value;
			}
		 }

		/// <summary>
		/// Works like MetaDataCacheEnabled, through CbFsDisableNonexistentFilesCache.
		/// </summary>
		public bool NonexistentFilesCacheEnabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return mNonexistentFilesCacheEnabled;
			}

			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				int retval = 1;
				if (Active)
					retval = Module1.CbFsDisableNonexistentFilesCache(mStorageID, value ? 0 : 1);
				if (retval == 0)
				{
					uint error = Module1.GetLastError();
					throw new ECBFSError(error);
				}
				mNonexistentFilesCacheEnabled = value;
			}
		 }

		/// <summary>
		/// Write-only and allowed only while inactive.
		/// </summary>
		public Guid StorageGuid
		{
			set
			{
				CheckInactive();
				mStorageGuid = value;
			}
		}

		/// <summary>
		/// Free storage for the caller. No code in this class reads it, and it can be set at any
		/// time.
		/// </summary>
		[Browsable(false)]
		public object Tag
		{
			get
			{
				return mTag;
			}

			set
			{
				mTag = value;
			}
		}

		/// <summary>
		/// Write-only and allowed only while inactive, where it throws errStorageIsActive with code
		/// 5. An 11-character name throws code 87. A null value throws when its Length is read.
		/// </summary>
		public String FileSystemName
		{
			set
			{
				if (!Active)
				{
					if (value.Length > MAX_FILE_SYSTEM_NAME_LENGTH)
						throw new ECBFSError("String length exceeds max file system name", 87);
					mFileSystemName = value;
				}
				else
					throw new ECBFSError(ECBFSError.errStorageIsActive, 5);
			}
		}

		/// <summary>
		/// While active, the native limit is set first and the field changes only if that succeeds.
		/// While inactive, the value is just stored.
		/// </summary>
		public long MaxFileSize
		{
			get
			{
				return mMaxFileSize;
			}

			set
			{
				if (Active)
				{
					if (Module1.CbFsSetMaxFileSize(mStorageID, value) != 0)
					{
						mMaxFileSize = value;
					}
					else
					{
						uint le = Module1.GetLastError();
						throw new ECBFSError(le);
					}
				}
				else
					mMaxFileSize = value;
			}
		}

		/// <summary>
		/// Each callback property here reads its field directly and writes through the matching
		/// setter above, so writes follow that setter's active-state rule.
		/// </summary>
		public CbFsIsDirectoryEmptyEvent OnIsDirectoryEmpty
		{
			get { return mOnIsDirectoryEmpty; }
			set { SetOnIsDirectoryEmpty(value); }
		}

		public CbFsEnumerateNamedStreamsEvent OnEnumerateNamedStreams
		{
			get { return mOnEnumerateNamedStreams; }
			set { SetOnEnumerateNamedStreams(value); }
		}

		public CbFsSetFileSecurityEvent OnSetFileSecurity
		{
			get { return mOnSetFileSecurity; }
			set { SetOnSetSecurity(value); }
		}

		public CbFsGetFileSecurityEvent OnGetFileSecurity
		{
			get { return mOnGetFileSecurity; }
			set { SetOnGetSecurity(value); }
		}

		public CbFsMountEvent OnMount
		{
			get { return mOnMount; }
			set { SetOnMount(value); }
		}

		public CbFsUnmountEvent OnUnmount
		{
			get { return mOnUnmount; }
			set { SetOnUnmount(value); }
		}

		public CbFsGetVolumeSizeEvent OnGetVolumeSize
		{
			get { return mOnGetVolumeSize; }
			set { SetOnGetVolumeSize(value); }
		}

		public CbFsGetVolumeLabelEvent OnGetVolumeLabel
		{
			get { return mOnGetVolumeLabel; }
			set { SetOnGetVolumeLabel(value); }
		}

		public CbFsSetVolumeLabelEvent OnSetVolumeLabel
		{
			get { return mOnSetVolumeLabel; }
			set { SetOnSetVolumeLabel(value); }
		}

		public CbFsGetVolumeIdEvent OnGetVolumeId
		{
			get { return mOnGetVolumeId; }
			set { SetOnGetVolumeId(value); }
		}

		public CbFsCreateFileEvent OnCreateFile
		{
			get { return mOnCreateFile; }
			set { SetOnCreateFile(value); }
		}

		public CbFsOpenFileEvent OnOpenFile
		{
			get { return mOnOpenFile; }
			set { SetOnOpenFile(value); }
		}

		public CbFsCleanupFileEvent OnCleanupFile
		{
			get { return mOnCleanupFile; }
			set { SetOnCleanupFile(value); }
		}

		public CbFsCloseFileEvent OnCloseFile
		{
			get { return mOnCloseFile; }
			set { SetOnCloseFile(value); }
		}

		public CbFsGetFileInfoEvent OnGetFileInfo
		{
			get { return mOnGetFileInfo; }
			set { SetOnGetFileInfo(value); }
		}

		public CbFsEnumerateDirectoryEvent OnEnumerateDirectory
		{
			get { return mOnEnumerateDirectory; }
			set { SetOnEnumerateDirectory(value); }
		}

		public CbFsCloseDirectoryEnumerationEvent OnCloseDirectoryEnumeration
		{
			get { return mOnCloseDirectoryEnumeration; }
			set { SetOnCloseDirectoryEnumeration(value); }
		}

		public CbFsCloseNamedStreamsEnumerationEvent OnCloseNamedStreamsEnumeration
		{
			get { return mOnCloseNamedStreamsEnumeration; }
			set { SetOnCloseNamedStreamsEnumeration(value); }
		}

		public CbFsSetAllocationSizeEvent OnSetAllocationSize
		{
			get { return mOnSetAllocationSize; }
			set { SetOnSetAllocationSize(value); }
		}

		public CbFsSetEndOfFileEvent OnSetEndOfFile
		{
			get { return mOnSetEndOfFile; }
			set { SetOnSetEndOfFile(value); }
		}

		public CbFsSetFileAttributesEvent OnSetFileAttributes
		{
			get { return mOnSetFileAttributes; }
			set { SetOnSetFileAttributes(value); }
		}

		public CbFsCanFileBeDeletedEvent OnCanFileBeDeleted
		{
			get { return mOnCanFileBeDeleted; }
			set { SetOnCanFileBeDeleted(value); }
		}

		public CbFsDeleteFileEvent OnDeleteFile
		{
			get { return mOnDeleteFile; }
			set { SetOnDeleteFile(value); }
		}

		public CbFsRenameOrMoveFileEvent OnRenameOrMoveFile
		{
			get { return mOnRenameOrMoveFile; }
			set { SetOnRenameOrMoveFile(value); }
		}

		public CbFsReadFileEvent OnReadFile
		{
			get { return mOnReadFile; }
			set { SetOnRead(value); }
		}

		public CbFsWriteFileEvent OnWriteFile
		{
			get { return mOnWriteFile; }
			set { SetOnWrite(value); }
		}

		public CbFsGetFileNameByFileIdEvent OnGetFileNameByFileId
		{
			get { return mOnGetFileNameByFileId; }
			set { SetOnGetFileNameByFileId(value); }
		}

		public CbFsFlushFileEvent OnFlushFile
		{
			get { return mOnFlushFile; }
			set { SetOnFlushFile(value); }
		}

		/// <summary>
		/// Backed by mOnStorageDestroyed, and can be replaced even while a storage exists.
		/// </summary>
		public CbFsStorageEjectedEvent OnStorageEjected
		{
			get { return mOnStorageDestroyed; }
			set { SetOnStorageEjected(value); }
		}

		public CbFsSetValidDataLengthEvent OnSetValidDataLength
		{
			get { return mOnSetValidDataLength; }
			set { SetOnSetValidDataLength(value); }
		}
		#endregion
		/// <summary>
		/// When disposing, FinalRelease runs first, and the finally block still disposes the base
		/// component if FinalRelease throws. The finalizer path only disposes the base component.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try {
					FinalRelease();
				}
				finally {
					base.Dispose(true);
				}
			}
			else {
				base.Dispose(false);
			}
		}
	}
}
