/*
 * Embedded COM declarations for the few Word automation members this add-in calls. On the
 * selection these are its text, start, end, font and range, collapsing it, and inserting WordML
 * into it. On a range they are its text, font, bounds and selecting it. The application exposes
 * only its selection, and the font only its name. Each interface carries Word's interface Guid,
 * and each member carries the DispId Word assigns to it.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport()]
    [Guid("0002095E-0000-0000-C000-000000000046")]
    [DefaultMember("Text")]
    [TypeIdentifier()]
    public interface Range
    {
        string Text
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        Font Font
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(5)]
            [param: In(), MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(65535)]
        void Select();

        [DispId(100)]
        void SetRange([In()]
		int Start, [In()]
		int End);
}

[ComImport()]
[Guid("00020975-0000-0000-C000-000000000046")]
[DefaultMember("Text")]
[TypeIdentifier()]
public interface Selection
{
	#region COM Properties

	string Text
	{
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[DispId(0)]
		[param: In(), MarshalAs(UnmanagedType.BStr)]
		set;
	}

	/// <summary>
	/// Start can be read and set, while End below is declared read-only.
	/// </summary>
	int Start
	{
		[DispId(3)]
		get;
		[DispId(3)]
		[param: In()]
		set;
	}

	int End
	{
		[DispId(4)]
		get;
	}

	Font Font
	{
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
		[DispId(5)]
		[param: In(), MarshalAs(UnmanagedType.Interface)]
		set;
	}

	Range Range
	{
		[DispId(400)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}

	#endregion

	#region COM Methods

	[DispId(101)]
	void Collapse([In(), Optional(), MarshalAs(UnmanagedType.Struct)]
		ref object Direction);

	[DispId(1028)]
	void InsertXML([In(), MarshalAs(UnmanagedType.BStr)]
		string XML, [In(), Optional(), MarshalAs(UnmanagedType.Struct)]
		ref object Transform);

	#endregion
}

[ComImport()]
[Guid("00020970-0000-0000-C000-000000000046")]
[TypeIdentifier()]
public interface Application
{
	Selection Selection
	{
		[DispId(5)]
		[return: MarshalAs(UnmanagedType.Interface)]
		get;
	}
}

[ComImport()]
[Guid("00020952-0000-0000-C000-000000000046")]
[TypeIdentifier()]
public interface Font
{
	string Name
	{
		[DispId(142)]
		[return: MarshalAs(UnmanagedType.BStr)]
		get;
		[DispId(142)]
		[param: In(), MarshalAs(UnmanagedType.BStr)]
		set;
	}
}

[TypeIdentifier("00020905-0000-0000-c000-000000000046", 
   "Microsoft.Office.Interop.Word.WdCollapseDirection")]
public enum WdCollapseDirection
{
   /// <summary>
   /// These values are Word's own: collapsing to the start is 1 and to the end is 0, so they must
   /// not be renumbered.
   /// </summary>
   wdCollapseStart=1,
   wdCollapseEnd=0,
}
}
