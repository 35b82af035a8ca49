/*
 * Drives the Windows directory object picker through COM. Each SetScope call appends one scope
 * record and turns every set ScopeFilter bit into up-level and down-level filter flags. ShowDialog
 * later hands all the records collected so far to the picker, shows it and, when objects are
 * chosen, reads the returned selection list from a global memory block into DSObject entries in
 * selectionList. The structs mirror native layouts that the picker reads and writes, so their
 * field order and types must stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElreVan.DirectoryService
{
	unsafe struct _DSOP_SCOPE_INIT_INFO
	{
		public uint cbSize, flType, flScope, flBothModes, flMixedModeOnly, flNativeModeOnly, flDownlevel;
		public char* pwzDcName, pwzADsPath;
		public int hr;
	}

	unsafe struct _DSOP_INIT_INFO
	{
		public uint cbSize; public char* pwzTargetComputer;
		public uint cDsScopeInfos; public _DSOP_SCOPE_INIT_INFO* aDsScopeInfos;
		public uint flOptions, cAttributesToFetch; public char** apwzAttributeNames;
	}

	unsafe struct _DS_SELECTION
	{
		public char* pwzName, pwzADsPath, pwzClass, pwzUPN;
		public void* pvarFetchedAttributes;
		public uint flScopeType;
	}

	unsafe struct FORMATETC { public ushort cfFormat; public void* ptd; public uint dwAspect; public int lindex; public uint tymed; }

	struct STGMEDIUM { public uint tymed; public IntPtr hGlobal, pUnkForRelease; }

	[ComImport, Guid("0000010E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	unsafe interface IDataObject
	{
		[PreserveSig] int GetData(FORMATETC* format, STGMEDIUM* medium);
	}

	[ComImport, Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	unsafe interface IDsObjectPicker
	{
		[PreserveSig] int Initialize(_DSOP_INIT_INFO* info);
		[PreserveSig] int InvokeDialog(IntPtr hwndParent, out IDataObject data);
	}

	public partial class DSObjectPicker
	{
		private const uint DSOP_FLAG_MULTISELECT = 0x1;
		private const int S_FALSE = 1;
		private static Guid CLSID_DsObjectPicker = new Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7");
		private static Guid IID_IDsObjectPicker = typeof(IDsObjectPicker).GUID;

		// The up-level and down-level filter flags of each ScopeFilter bit, lowest first.
		private static readonly uint[] upLevelFilter = { 0x2, 0x800, 0x300, 0xC0, 0x30, 0x4, 0x8, 0x3F4, 0x400 };
		/// <summary>
		/// Both tables are indexed by the same bit position, so they must keep equal lengths,
		/// because SetScope loops over the length of the up-level table only.
		/// </summary>
		private static readonly uint[] downLevelFilter = { 0x80000001, 0x80000008, 0x80000002, 0x80000004, 0, 0x80000002, 0x80020000, 0x80000006, 0 };

		[DllImport("ole32.dll")]
		private static extern int CoCreateInstance(ref Guid clsid, IntPtr outer, uint context, ref Guid iid, out IDsObjectPicker picker);
		[DllImport("ole32.dll")]
		private static extern unsafe void ReleaseStgMedium(STGMEDIUM* medium);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern uint RegisterClipboardFormatW(string format);
		[DllImport("kernel32.dll")]
		private static extern unsafe void* GlobalLock(IntPtr hMem);
		[DllImport("kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		public unsafe void SetScope(uint scopeType, ScopeFilter filter)
		{
			// Each call takes the next free entry of scopeInit and advances scopeCount, so two
			// calls give the picker two scopes.
			_DSOP_SCOPE_INIT_INFO* scope = scopeInit + scopeCount++;
			scope->cbSize = (uint)sizeof(_DSOP_SCOPE_INIT_INFO);
			scope->flType = scopeType;
			// For a filter value of 5 (bits 0 and 2), flBothModes gets 0x2 | 0x300 = 0x302 and
			// flDownlevel gets 0x80000001 | 0x80000002 = 0x80000003. Bits above 8 are ignored.
			for (int bit = 0; bit < upLevelFilter.Length; bit++)
			{
				if (((int)filter & (1 << bit)) != 0)
				{
					scope->flBothModes |= upLevelFilter[bit];
					scope->flDownlevel |= downLevelFilter[bit];
				}
			}
		}

		/// <summary>
		/// True when objects were chosen; false when the user cancelled.
		/// </summary>
		public unsafe bool ShowDialog(IntPtr hwndParent)
		{
			_DSOP_INIT_INFO init = new _DSOP_INIT_INFO();
			init.cbSize = (uint)sizeof(_DSOP_INIT_INFO);
			init.cDsScopeInfos = (uint)scopeCount;
			init.aDsScopeInfos = scopeInit;
			init.flOptions = multiSelect ? DSOP_FLAG_MULTISELECT : 0;
			IDsObjectPicker picker;
			Marshal.ThrowExceptionForHR(CoCreateInstance(ref CLSID_DsObjectPicker, IntPtr.Zero, 1, ref IID_IDsObjectPicker, out picker));
			Marshal.ThrowExceptionForHR(picker.Initialize(&init));
			IDataObject data;
			int hr = picker.InvokeDialog(hwndParent, out data);
			// ThrowExceptionForHR throws only for failure codes, so S_FALSE, the cancel result,
			// passes through to the check below.
			Marshal.ThrowExceptionForHR(hr);
			if (hr == S_FALSE)
				return false;

			// The picker's selection is requested in this registered clipboard format and comes
			// back as a global memory handle.
			FORMATETC format = new FORMATETC { cfFormat = (ushort)RegisterClipboardFormatW("CFSTR_DSOP_DS_SELECTION_LIST"), dwAspect = 1, lindex = -1, tymed = 1 };
			STGMEDIUM medium;
			Marshal.ThrowExceptionForHR(data.GetData(&format, &medium));
			uint* list = (uint*)GlobalLock(medium.hGlobal);
			// The block starts with two 32-bit counts, the first being the number of items, and
			// the selection array follows them.
			_DS_SELECTION* item = (_DS_SELECTION*)(list + 2);
			selectionList = new List<DSObject>();
			// The loop must finish before GlobalUnlock and ReleaseStgMedium, because item points
			// into the locked block.
			for (uint i = 0; i < list[0]; i++, item++)
				selectionList.Add(new DSObject(item->pwzClass, item->pwzADsPath, item->pwzName, item->pwzUPN));
			GlobalUnlock(medium.hGlobal);
			ReleaseStgMedium(&medium);
			return true;
		}
	}
}
