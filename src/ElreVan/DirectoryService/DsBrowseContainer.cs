/*
 * Shows the directory container browse dialog through DsBrowseForContainerW. Each ShowDialog call
 * allocates one zeroed native block that holds the browse structure followed by its own path
 * buffer, and it frees any earlier block first. Path reads the chosen container from that buffer,
 * so it needs a prior ShowDialog call.
 */
using System;
using System.Runtime.InteropServices;

namespace ElreVan.DirectoryService
{
    /// <summary>
    /// Passed to native code by pointer, so the field order must match the native layout.
    /// </summary>
    unsafe struct _DSBROWSEINFOW
    {
        public uint cbStruct;
        public IntPtr hwndOwner;
        public char* pszCaption, pszTitle, pszRoot, pszPath;
        public uint cchPath, dwFlags;
        public IntPtr pfnCallback, lParam;
        public uint dwReturnFormat;
        public char* pUserName, pPassword, pszObjectClass;
        public uint cchObjectClass;
    }

    public class DsBrowseContainer : IDisposable
    {
        unsafe _DSBROWSEINFOW* browseInfo;

        private const int MAX_PATH = 260;
        private const int IDOK = 1;

        [DllImport("dsuiext.dll", CharSet = CharSet.Unicode)]
        private static extern unsafe int DsBrowseForContainerW(_DSBROWSEINFOW* browseInfo);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void* calloc(UIntPtr count, UIntPtr size);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void free(void* block);

        public DsBrowseContainer()
        {
        }

        /// <summary>
        /// True when a container was chosen. The path buffer follows the browse info.
        /// </summary>
        public unsafe bool ShowDialog(IntPtr hwndOwner)
        {
            ReleaseDsBrowseInfo();
            // The size adds 520 bytes, which is 260 two-byte UTF-16 characters. calloc zeroes the
            // block, so the caption, flags, callback and other unset fields start as null or zero.
            browseInfo = (_DSBROWSEINFOW*)calloc((UIntPtr)1, (UIntPtr)(sizeof(_DSBROWSEINFOW) + MAX_PATH * 2));
            browseInfo->cbStruct = (uint)sizeof(_DSBROWSEINFOW);
            browseInfo->hwndOwner = hwndOwner;
            // Pointer arithmetic advances by one whole struct, which points into the trailing
            // buffer.
            browseInfo->pszPath = (char*)(browseInfo + 1);
            // Counted in characters, not bytes.
            browseInfo->cchPath = MAX_PATH;
            // Only IDOK counts as a choice; cancel and error codes both give false.
            return DsBrowseForContainerW(browseInfo) == IDOK;
        }

        public unsafe string Path
        {
            get { return new string(browseInfo->pszPath); }
        }

#region IDisposable Members

        unsafe private void ReleaseDsBrowseInfo()
        {
            // free accepts null, so this runs before any dialog or twice without harm.
            free(browseInfo);
            browseInfo = null;
        }

        protected virtual void Dispose (bool disposing) 
		{
			if (disposing) 
			{
                ReleaseDsBrowseInfo();
			}
			else
			{
                ReleaseDsBrowseInfo();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

#endregion

    }
}
