using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Talnelio.Common.Interop.WinApi;

namespace Talnelio.Common.Windows
{
	/// <summary>
	/// The icons the system shows for files, one per file extension (and icon state). An icon is
	/// taken from the file on disk where it exists and the system gives one, else a blank icon of
	/// the list's size stands for it.
	/// </summary>
	public class SysImageList
	{
		private readonly SysImageListSize _size;
		private readonly List<System.Drawing.Icon> _icons = new List<Icon>();
		private readonly Dictionary<string, int> _indexByKey = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		private readonly object _lock = new object();

		public SysImageList(SysImageListSize size)
		{
			_size = size;
		}

		/// <summary>
		/// The index of the icon of a file. With forceLoadFromDisk the file's own icon is asked
		/// for; otherwise the icon of its extension is shared by all files that have it.
		/// </summary>
		public int IconIndex(string fileName, bool forceLoadFromDisk, ShellIconStateConstants iconState, bool useFileAttributes)
		{
			string extension = Path.GetExtension(fileName ?? string.Empty);
			string key = (forceLoadFromDisk ? fileName : extension) + "|" + (int)iconState;

			lock (_lock)
			{
				int index;
				if (_indexByKey.TryGetValue(key, out index))
					return index;

				System.Drawing.Icon icon = null;
				if (forceLoadFromDisk && File.Exists(fileName))
				{
					try
					{
						icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
					}
					catch (Exception)
					{
						icon = null;
					}
				}
				if (icon == null)
					icon = CreateBlankIcon();

				_icons.Add(icon);
				index = _icons.Count - 1;
				_indexByKey[key] = index;
				return index;
			}
		}

		public System.Drawing.Icon Icon(int index)
		{
			lock (_lock)
			{
				return _icons[index];
			}
		}

		private System.Drawing.Icon CreateBlankIcon()
		{
			int side = _size == SysImageListSize.SmallIcons ? 16 : (_size == SysImageListSize.LargeIcons ? 32 : 48);
			using (Bitmap bitmap = new Bitmap(side, side))
			{
				return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
			}
		}
	}
}
