/*
 * Wraps a native object picker setup: the constructor reserves a zeroed 280-byte block from the C
 * runtime heap for _DSOP_SCOPE_INIT_INFO data and initializes COM as apartment-threaded on the
 * calling thread. The enum values are bit flags that are combined with OR and passed to SetScope.
 * The selection list is exposed through SelectedObject. Disposal clears that list and returns the
 * native block to the same C runtime heap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElreVan.DirectoryService
{
    public partial class DSObjectPicker : IDisposable
    {
        private const uint COINIT_APARTMENTTHREADED = 0x2;

        /// <summary>
        /// malloc, memset and free come from one runtime so that the block is released by the
        /// allocator that created it.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void* malloc(UIntPtr size);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void* memset(void* dest, int value, UIntPtr count);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void free(void* block);

        [DllImport("ole32.dll")]
        private static extern int CoInitializeEx(IntPtr reserved, uint coInit);

        unsafe private _DSOP_SCOPE_INIT_INFO* scopeInit;

        private bool multiSelect;

        private int scopeCount;

        private List<DSObject> selectionList;

        public enum ScopeFilter
        {
            Users = 0x00000001,
            Computers = 0x00000002,
            LocalGroups = 0x00000004,
            GlobalGroups = 0x00000008,
            UniversalGroups = 0x00000010,
            BuiltinGroups = 0x00000020,
            WellKnownPrincipals = 0x00000040,
            Groups = 0x00000080,
            Contacts = 0x100
        }
        /// <summary>
        /// Values are single bits; the SetScope shortcut ORs 0x2, 0x4 and 0x8 into 0xE.
        /// </summary>
        public enum ScopeType 
        {
            Computer = 0x00000001,
            UpLevelJoinedDomain = 0x00000002,
            DownLevelJoinedDomain = 0x00000004,
            EnterpriseDomain = 0x00000008,
            GlobalCatalog = 0x00000010,
            ExternalUpLevelDomain = 0x00000020,
            ExternalDownLevelDomain = 0x00000040,
            Workgroup = 0x00000080,
            UserEnteredUpLevelScope = 0x00000100,
            UserEnteredDownLevelScope = 0x00000200

        }

        public unsafe DSObjectPicker()
        {
            this.scopeInit = null;
            multiSelect = false;
            scopeInit = (_DSOP_SCOPE_INIT_INFO *) malloc((UIntPtr)280);
            // Zeroing leaves every unset field in the block as zero or null.
            memset(scopeInit, 0, (UIntPtr)280);
            scopeCount=0;

            CoInitializeEx(IntPtr.Zero, COINIT_APARTMENTTHREADED);

        }

#region IDisposable Members

        private void ReleaseDSObjectPicker()
        {
            if (selectionList != null)
            {
                selectionList.Clear();
                if (selectionList is IDisposable)
                {
                    (selectionList as IDisposable).Dispose();
                }
                selectionList = null;
            }
            ReleaseDSOP_SCOPE_INIT_INFO();
        }

        public bool MultiSelect
        {
            // Write-only; the value is only stored in multiSelect here.
            set {
                multiSelect = value;
            }
        }

        public List<DSObject> SelectedObject
        {
            get
            {
                // Returns null once disposal has run.
                return selectionList;
            }
        }

        public void SetScope(ScopeFilter filter)
        {
            SetScope((uint)(ScopeType.UpLevelJoinedDomain | ScopeType.DownLevelJoinedDomain | ScopeType.EnterpriseDomain), filter);
        }

        unsafe private void ReleaseDSOP_SCOPE_INIT_INFO()
        {
            // The null check and reset make repeated releases harmless, so calling Dispose twice
            // does not free the block twice.
            if (scopeInit != null)
            {
                free(scopeInit);
                scopeInit = null;
            }
        }

		protected virtual void Dispose (bool disposing) 
		{
			// Only the disposing path touches the managed list; the other path releases native
			// memory alone.
			if (disposing) 
			{
                ReleaseDSObjectPicker();
			}
			else
			{
                ReleaseDSOP_SCOPE_INIT_INFO();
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
