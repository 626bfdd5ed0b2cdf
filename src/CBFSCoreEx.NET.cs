/*
 * Defines an exception that carries a numeric error code beside its message, built on
 * Win32Exception. A caller supplies a message, a code, or both. With only a code, the message
 * comes from a short table of license and initialization texts, or else from the system message
 * for that code. ErrorCode and DecodeException both report the code stored here rather than the
 * inherited value.
 */
namespace CallbackFS {
        
        using System;
        
        /// <summary>
        /// CBFS Error object
        /// </summary>
        [System.Serializable()]
        public class ECBFSError : System.ComponentModel.Win32Exception, System.IDisposable
        {
            /// <summary>
            /// Starts at 1359, the same code the message-only constructor hands to the base, so
            /// that constructor leaves it as is.
            /// </summary>
            internal int mErrorCode = 1359;

            /// <summary>
            /// CBFS Error object 
			/// </summary>
            /// <param name="Message">Error message code</param>
            /// <param name="ErrorCode">Error code</param>
            public ECBFSError(String Message, uint ErrorCode) : base((int)ErrorCode, Message)
            {
                mErrorCode = (int)ErrorCode;
                // A zero code is kept as -1, so new ECBFSError("x", 0) reports ErrorCode -1 while
                // the base NativeErrorCode stays 0.
                if (ErrorCode == 0) mErrorCode = -1;
            }

            /// <summary>
			/// CBFS Error constructor
            /// </summary>
            /// <param name="Message">Error message code</param>
            public ECBFSError(String Message) : base(1359, Message)
            {
            }

            /// <summary>
            /// CBFS Error object with the message that belongs to the code
            /// </summary>
            /// <param name="ErrorCode">Error code</param>
            public ECBFSError(uint ErrorCode) : this(GetMessageFromErrorCode(ErrorCode), ErrorCode)
            {
            }

            private void ReleaseResources()
            {
            }

            /// <summary>
            /// Error string from object.
            /// </summary>
            public override System.String ToString()
            {
                // Gives only the message, without the type name and stack trace that
                // Exception.ToString would add.
                return Message;
            }

            /// <summary>
            /// Decodes exception to error code
            /// </summary>
            public int DecodeException()
            {
                return mErrorCode;
            }

            /// <summary>
            /// Gets error code
            /// </summary>
            public override int ErrorCode {
                // Replaces the inherited ErrorCode with the stored code, which matches
                // NativeErrorCode except when 0 was passed.
                get
                {
                    return mErrorCode;
                }
            }
            
            /// <summary>
            /// These static, non-readonly texts are shared by every instance, so changing one
            /// changes every later lookup.
            /// </summary>
            internal static System.String errInvalidKey = "Not valid license key";
            internal static System.String errExpired = "Your license key is expired";
            internal static System.String errProductID = "License key is used with not proper product";
            internal static System.String errInvalidData = "License key missing some information";
            internal static System.String errNotInitialized = "Inititalization error. Invoke CallbackFileSystem::Initialize() method first";
            internal static System.String errStorageNotActive = "Storage is Not Active";
            internal static System.String errStorageIsActive = "Storage is Active";
            internal static System.String errInvalidMountingPointIndex = "Invalid Index Value for Mounting Point";
            internal static System.String errInvalidSectorSize = "Invalid sector size";
            internal static System.String errUnknown = "Unknown error";
            
            internal static String GetMessageFromErrorCode(uint ErrorCode)
            {
                switch(ErrorCode)
    {
    case 7049:
        return errProductID;
    case 7002:
        return errInvalidData;
    case 21:
        return errNotInitialized;
    case 7055:
        return errInvalidKey;
    case 7056:
        return errExpired;
    default:
        // Any other code gets the system text for that Win32 code, and a value above int.MaxValue
        // wraps to a negative int in the cast.
        return new System.ComponentModel.Win32Exception((int)ErrorCode).Message;
    }
            }

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }
        
        /// <summary>
        /// Deinitialization function
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The class declares no finalizer, so this only matters if a derived class adds one.
            System.GC.SuppressFinalize(this);
        }
    }
    }
