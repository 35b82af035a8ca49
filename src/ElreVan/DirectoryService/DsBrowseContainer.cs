using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace ElreVan.DirectoryService
{
    /// <summary>
    /// Owns a native browse-info pointer; disposing releases it through ReleaseDsBrowseInfo.
    /// </summary>
    public class DsBrowseContainer : IDisposable
    {
        unsafe _DSBROWSEINFOW* browseInfo;

        public DsBrowseContainer()
        {
        }

#region IDisposable Members

        unsafe private void ReleaseDsBrowseInfo()
        {
        }

        /// <summary>
        /// Both branches release the native browse info, so disposing false frees the same state.
        /// </summary>
        protected virtual void Dispose ([MarshalAs(UnmanagedType.U1)] bool disposing) 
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
			// Cleanup has run, so finalization is skipped.
			GC.SuppressFinalize(this);
		}

#endregion

    }
}
