// Stand-in for the SharpShell library: only what LugExt uses (context menu and icon overlay bases,
// the server association attribute, FILE_ATTRIBUTE), plus the entry points through which a shell
// hands an extension its selection and asks for its menu or an overlay.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SharpShell.Interop;

namespace SharpShell.Attributes
{
	public enum AssociationType
	{
		AllFiles,
		Directory,
		Class
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class COMServerAssociationAttribute : Attribute
	{
		public COMServerAssociationAttribute(AssociationType associationType, params string[] associations)
		{
			AssociationType = associationType;
			Associations = associations;
		}

		public AssociationType AssociationType { get; }
		public string[] Associations { get; }
	}
}

namespace SharpShell.Interop
{
	[Flags]
	public enum FILE_ATTRIBUTE : uint
	{
		FILE_ATTRIBUTE_READONLY = 0x1,
		FILE_ATTRIBUTE_HIDDEN = 0x2,
		FILE_ATTRIBUTE_SYSTEM = 0x4,
		FILE_ATTRIBUTE_DIRECTORY = 0x10,
		FILE_ATTRIBUTE_ARCHIVE = 0x20,
		FILE_ATTRIBUTE_NORMAL = 0x80
	}
}

namespace SharpShell.SharpContextMenu
{
	public abstract class SharpContextMenu
	{
		protected abstract bool CanShowMenu();
		protected abstract ContextMenuStrip CreateMenu();

		/// <summary>The items the user right-clicked (empty for a folder background).</summary>
		protected IEnumerable<string> SelectedItemPaths { get; private set; } = new string[0];

		/// <summary>The folder whose background was right-clicked, else null.</summary>
		protected string FolderPath { get; private set; }

		/// <summary>The shell hands over the selection, or the folder for a background click.</summary>
		public void Initialize(string folderPath, IEnumerable<string> selectedItemPaths)
		{
			FolderPath = folderPath;
			SelectedItemPaths = selectedItemPaths.ToArray();
		}

		/// <summary>The shell asks for the menu: null when the extension shows none.</summary>
		public ContextMenuStrip QueryContextMenu()
		{
			return CanShowMenu() ? CreateMenu() : null;
		}
	}
}

namespace SharpShell.SharpIconOverlayHandler
{
	public abstract class SharpIconOverlayHandler
	{
		protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);
		protected abstract Icon GetOverlayIcon();
		protected abstract int GetPriority();

		/// <summary>The shell asks whether the overlay applies to a path.</summary>
		public bool IsMemberOf(string path, FILE_ATTRIBUTE attributes)
		{
			return CanShowOverlay(path, attributes);
		}
	}
}
