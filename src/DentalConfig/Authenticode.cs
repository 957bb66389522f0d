using System;
using System.Runtime.InteropServices;

namespace DentalConfig
{
    /// <summary>
    /// Mirrors the native file info structure, so field order and types must match it. Only the
    /// instance created in the using statement should be disposed: copies share pgKnownSubject, and
    /// Dispose does not reset it.
    /// </summary>
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        public uint cbStruct;
        /// <summary>
        /// On Windows this marshals as a wide string, matching the API's wide path field.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // The API reads cbStruct to recognise which layout it was given, so it must be the
            // marshalled size.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;

            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            // With no handle, the API opens the file by its path.
            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // With Guid.Empty no buffer was allocated, so there is nothing to free.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }

    /// <summary>
    /// Mirrors the native WinVerifyTrust data structure: verify one file, without UI, with no
    /// revocation check. The file info is copied into unmanaged memory that Dispose frees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WINTRUST_DATA : IDisposable
    {
        public uint cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public UiChoice dwUIChoice;
        public RevocationCheckFlags fdwRevocationChecks;
        public UnionChoice dwUnionChoice;
        public IntPtr pInfoStruct;
        public StateAction dwStateAction;
        public IntPtr hWVTStateData;
        /// <summary>
        /// A pointer, not a string, so that writing this struct over raw memory frees nothing.
        /// </summary>
        public IntPtr pwszURLReference;
        public TrustProviderFlags dwProvFlags;
        public UIContext dwUIContext;

        public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
        {
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            pPolicyCallbackData = IntPtr.Zero;
            pSIPClientData = IntPtr.Zero;
            dwUIChoice = UiChoice.NoUI;
            fdwRevocationChecks = RevocationCheckFlags.None;
            dwUnionChoice = UnionChoice.File;
            pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
            Marshal.StructureToPtr(fileInfo, pInfoStruct, false);
            dwStateAction = StateAction.Ignore;
            hWVTStateData = IntPtr.Zero;
            pwszURLReference = IntPtr.Zero;
            dwProvFlags = TrustProviderFlags.Safer;
            dwUIContext = UIContext.Execute;
        }

        public void Dispose()
        {
            if (pInfoStruct != IntPtr.Zero)
            {
                // Frees the copy of the file path string, then the block itself.
                Marshal.DestroyStructure(pInfoStruct, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(pInfoStruct);
                pInfoStruct = IntPtr.Zero;
            }
        }
    }

    /// <summary>
    /// A class to wrap an unmanaged pointer in a managed object
    /// to ensure it is released even if an exception occurs. Meant
    /// to be allocated in a using statement.
    /// </summary>
    ///
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private AllocMethod m_meth;

        /// <summary>
        /// Internal ctor.
        /// </summary>
        /// <param name="ptr">The pointer itself.</param>
        /// <param name="method">
        /// Allocation method to determine what release method to
        /// use.
        /// </param>
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        /// <summary>
        /// Frees the memory if Dispose was never called.
        /// </summary>
        ~UnmanagedPointer()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                // Okay, what method did we use?
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                // Clearing the pointer makes a second Dispose, or the finalizer after Dispose, a
                // no-op. Allocation methods other than the two checked above are not freed here.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        // Return the pointer as an IntPtr
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            // After Dispose this yields IntPtr.Zero. A null wrapper throws a
            // NullReferenceException.
            return ptr.m_ptr;
        }
    }

}
