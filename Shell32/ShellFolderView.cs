/*
 * Declares COM interop interfaces for reading the selection of a shell folder view.
 * IShellFolderViewDual2.SelectedItems returns a FolderItems collection, and enumerating it yields
 * FolderItem objects whose Name and Path come back as BSTR strings. The _VtblGap members reserve
 * the vtable slots ahead of each declared member so that calls reach the right slot, and removing
 * or reordering members shifts every later call.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Shell32
{
	[ComImport]
	[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[DefaultMember("Name")]
	[TypeIdentifier]
	public interface FolderItem
	{
		void _VtblGap1_2();

		[DispId(0)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(0)]
			[param: MarshalAs(UnmanagedType.BStr)]
			[param: In]
			set;
		}

		[DispId(1610743812)]
		string Path
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1610743812)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	[ComImport]
	[Guid("744129E0-CBE5-11CE-8350-444553540000")]
	[TypeIdentifier]
	public interface FolderItems : IEnumerable
	{
		void _VtblGap1_4();

		/// <summary>
		/// The custom marshaler wraps the COM enumerator as an IEnumerator, so foreach can walk the
		/// selected items.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}

	[ComImport]
	[TypeIdentifier]
	[Guid("31C147B6-0ADE-4A3C-B514-DDF932EF6D17")]
	public interface IShellFolderViewDual2 : IShellFolderViewDual
	{
		void _VtblGap1_3();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1610743811)]
		[return: MarshalAs(UnmanagedType.Interface)]
		FolderItems SelectedItems();
	}
}
