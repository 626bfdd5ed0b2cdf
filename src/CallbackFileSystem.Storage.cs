using System;
using System.Runtime.InteropServices;

namespace CallbackFS
{
	public partial class CallbackFileSystem
	{
		/// <summary>
		/// The longest name a mounting point can have, with its terminating zero.
		/// </summary>
		private const int MountingPointBufferLength = 32768;

		/// <summary>
		/// The component itself, handed to the driver as the callback context by MountMedia.
		/// </summary>
		private GCHandle mCallbackContext;

		[return: MarshalAs(UnmanagedType.U1)]
		private bool GetActive()
		{
			// True only while media is mounted on an existing storage.
			return (UInt32.MaxValue != mStorageID) && (Module1.CbFsIsMediaMounted(mStorageID) != 0);
		}

		private unsafe int GetMountingPointCount()
		{
			if (UInt32.MaxValue == mStorageID)
				return 0;
			int count = 0;
			int retval = Module1.CbFsGetSymLinkCount(mStorageID, &count);
			uint le = Module1.GetLastError();
			if (retval == 0)
				throw new ECBFSError(le);
			return count;
		}

		public void CreateStorage()
		{
			CheckInactive();
			if (!mInitialized)
				throw new ECBFSError(21);
			unsafe
			{
				uint storageID = UInt32.MaxValue;
				Guid storageGuid = mStorageGuid;
				int retval = Module1.CbFsCreateStorage((int)mStorageType, mStorageCharacteristics, &storageGuid, &storageID);
				uint le = Module1.GetLastError();
				if (retval == 0)
					throw new ECBFSError(le);
				mStorageID = storageID;
			}
		}

		/// <summary>
		/// Registers the callbacks: the driver reaches the handlers and the settings through the
		/// component, handed on as the callback context.
		/// </summary>
		public void MountMedia(int Timeout)
		{
			CheckActive();
			if (!mCallbackContext.IsAllocated)
				mCallbackContext = GCHandle.Alloc(this);
			unsafe
			{
				IntPtr keyTmpPtr = Marshal.StringToHGlobalUni(mLicenseKey);
				char* ptrLicenseKey = (char*)keyTmpPtr.ToPointer();
				IntPtr nameTmpPtr = Marshal.StringToHGlobalUni(mFileSystemName);
				char* ptrFileSystemName = (char*)nameTmpPtr.ToPointer();
				int retval = Module1.CbFsRegisterCallback(mStorageID, (uint)Timeout, ptrLicenseKey, GCHandle.ToIntPtr(mCallbackContext).ToPointer(),
					mMinWorkerThreadCount, mMaxWorkerThreadCount, mProcessRestrictions ? 1 : 0, ptrFileSystemName);
				uint le = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)ptrLicenseKey);
				Marshal.FreeHGlobal((IntPtr)ptrFileSystemName);
				if (retval == 0)
				{
					mCallbackContext.Free();
					throw new ECBFSError(le);
				}
			}
		}

		public void GetMountingPoint(int Index, out String MountingPoint, out UInt32 Flags, out LUID AuthenticationId)
		{
			unsafe
			{
				uint flags = 0;
				LUID luid = new LUID();
				IntPtr tmpPtr = Marshal.AllocHGlobal(MountingPointBufferLength * sizeof(char));
				char* ptrMountingPoint = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsGetSymLink(mStorageID, Index, ptrMountingPoint, MountingPointBufferLength, &flags, &luid);
				uint le = Module1.GetLastError();
				MountingPoint = (retval != 0) ? new String(ptrMountingPoint) : null;
				Marshal.FreeHGlobal((IntPtr)ptrMountingPoint);
				if (retval == 0)
					throw new ECBFSError(le);
				Flags = flags;
				AuthenticationId = luid;
			}
		}

		public void DeleteMountingPoint(String MountingPoint, UInt32 Flags, object AuthenticationId)
		{
			CheckActive();
			unsafe
			{
				LUID luid = (LUID)AuthenticationId;
				IntPtr tmpPtr = Marshal.StringToHGlobalUni(MountingPoint);
				char* ptrMountingPoint = (char*)tmpPtr.ToPointer();
				int retval = Module1.CbFsDeleteSymLink(mStorageID, ptrMountingPoint, Flags, &luid);
				uint le = Module1.GetLastError();
				Marshal.FreeHGlobal((IntPtr)ptrMountingPoint);
				if (retval == 0)
					throw new ECBFSError(le);
			}
		}

		/// <summary>
		/// Deletes the storage, forcing unmount, and lets go of the callback context.
		/// </summary>
		private void FinalRelease()
		{
			DeleteStorage(true);
			if (mCallbackContext.IsAllocated)
				mCallbackContext.Free();
		}
	}
}
