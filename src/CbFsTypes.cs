/*
 * Declares the value types the component exposes: a storage kind that CreateStorage casts to int
 * for CbFsCreateStorage, the file actions that directory-change notification passes on, a flag set
 * of access rights for process lists, and the event delegate types. Every delegate here takes only
 * the sending component, so a handler gets no per-call arguments through its parameters.
 */
using System;

namespace CallbackFS
{
	public enum CbFsStorageType
	{
		/// <summary>
		/// CreateStorage passes this value on as an int, but CbFsCreateStorage in Module1 reads no
		/// storage type, so the choice changes nothing there.
		/// </summary>
		stDisk = 0
	}

	/// <summary>
	/// File change actions handed on by NotifyDirectoryChange (the Win32 FILE_ACTION_* values).
	/// </summary>
	public enum CbFsNotifyFileAction
	{
		/// <summary>
		/// Numbering starts at 1 and runs without gaps because CbFsNotifyChangeFileOutside accepts
		/// only actions from 1 to 5 and fails any other with error 87.
		/// </summary>
		faAdded = 1,
		faRemoved = 2,
		faModified = 3,
		faRenamedOldName = 4,
		faRenamedNewName = 5
	}

	/// <summary>
	/// Members combine as bits, so daRead | daWrite is 3. The Module1 process-list calls take
	/// DesiredAccess but store only the name or the ID.
	/// </summary>
	[Flags]
	public enum CbFsDesiredAccess
	{
		daRead = 1,
		daWrite = 2
	}

	public delegate void CbFsMountEvent(CallbackFileSystem Sender);
	public delegate void CbFsUnmountEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetVolumeSizeEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetVolumeLabelEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetVolumeLabelEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetVolumeIdEvent(CallbackFileSystem Sender);
	public delegate void CbFsCreateFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsOpenFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsCleanupFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsCloseFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetFileInfoEvent(CallbackFileSystem Sender);
	public delegate void CbFsEnumerateDirectoryEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetAllocationSizeEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetEndOfFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetFileAttributesEvent(CallbackFileSystem Sender);
	public delegate void CbFsCanFileBeDeletedEvent(CallbackFileSystem Sender);
	public delegate void CbFsDeleteFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsRenameOrMoveFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsReadFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsWriteFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsCloseDirectoryEnumerationEvent(CallbackFileSystem Sender);
	public delegate void CbFsCloseNamedStreamsEnumerationEvent(CallbackFileSystem Sender);
	public delegate void CbFsIsDirectoryEmptyEvent(CallbackFileSystem Sender);
	public delegate void CbFsEnumerateNamedStreamsEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetFileSecurityEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetFileSecurityEvent(CallbackFileSystem Sender);
	public delegate void CbFsGetFileNameByFileIdEvent(CallbackFileSystem Sender);
	public delegate void CbFsFlushFileEvent(CallbackFileSystem Sender);
	public delegate void CbFsStorageEjectedEvent(CallbackFileSystem Sender);
	public delegate void CbFsSetValidDataLengthEvent(CallbackFileSystem Sender);
}
