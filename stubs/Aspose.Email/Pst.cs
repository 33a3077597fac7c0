// Stand-in for the PST storage API (Aspose.Email.Storage.Pst): a .pst here is a ZIP archive holding
// store.txt (the store's display name), folders/<id>.txt (parent id, container class, display name)
// and messages/<folder id>/<n>.eml (each message's MIME). Every change is written to the file at once,
// so a store is complete on disk whether or not it is disposed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;

namespace Aspose.Email.Storage.Pst
{
	public enum FileFormatVersion
	{
		Unicode
	}

	/// <summary>
	/// Files written here are ZIP archives, not the PST format that Aspose.Email reads and writes,
	/// so FromFile opens only files this class created.
	/// </summary>
	public class PersonalStorage : IDisposable
	{
		readonly string path;
		readonly List<FolderInfo> folders = new List<FolderInfo>();
		ZipArchive reader;
		// The archive's central directory, kept here so that adding an entry need not read it back.
		readonly MemoryStream directory = new MemoryStream();
		ushort entries;
		uint directoryOffset;

		PersonalStorage(string path)
		{
			this.path = path;
			Store = new MessageStore(this);
		}

		public FolderInfo RootFolder => folders[0];
		public MessageStore Store { get; }

		/// <summary>
		/// The version argument is ignored in this stub; the archive layout is the same whatever is
		/// passed.
		/// </summary>
		public static PersonalStorage Create(string path, FileFormatVersion version)
		{
			PersonalStorage pst = new PersonalStorage(path);
			File.Delete(path);
			pst.NewFolder(null, "", "");
			return pst;
		}

		/// <summary>
		/// The writable argument is ignored: a store opened with false still takes AddSubFolder and
		/// AddMessage, which write to the file, whereas Aspose.Email allows no changes to a store
		/// opened that way.
		/// </summary>
		public static PersonalStorage FromFile(string path, bool writable)
		{
			PersonalStorage pst = new PersonalStorage(path);
			using (FileStream fs = File.OpenRead(path))
			{
				BinaryReader r = new BinaryReader(fs);
				fs.Position = fs.Length - 12;
				pst.entries = r.ReadUInt16();
				int size = r.ReadInt32();
				fs.Position = pst.directoryOffset = r.ReadUInt32();
				pst.directory.Write(r.ReadBytes(size));
			}
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.FullName.StartsWith("folders/")).OrderBy(e => int.Parse(Path.GetFileNameWithoutExtension(e.Name))))
				{
					string[] lines = ReadText(e).Split('\n');
					int parent = int.Parse(lines[0]);
					FolderInfo f = new FolderInfo(pst, pst.folders.Count, lines[1], lines[2]);
					pst.folders.Add(f);
					if (parent >= 0)
					{
						pst.folders[parent].SubFolders.Add(f);
					}
				}
				foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.FullName.StartsWith("messages/")).OrderBy(e => e.FullName, StringComparer.Ordinal))
				{
					pst.folders[int.Parse(e.FullName.Split('/')[1])].Messages.Add(new MessageInfo(e.FullName));
				}
			}
			return pst;
		}

		static string ReadText(ZipArchiveEntry e)
		{
			using (StreamReader r = new StreamReader(e.Open(), Encoding.UTF8))
			{
				return r.ReadToEnd();
			}
		}

		public MapiMessage ExtractMessage(MessageInfo info)
		{
			reader ??= ZipFile.OpenRead(path);
			using (Stream s = reader.GetEntry(info.EntryName).Open())
			{
				return new MapiMessage(MimeKit.MimeMessage.Load(s));
			}
		}

		static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(i =>
		{
			uint c = (uint)i;
			for (int k = 0; k < 8; k++)
			{
				c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c;
		}).ToArray();

		// Adds one deflated entry to the archive in place: the entry is written where the central
		// directory was, then the central directory with the entry added (ZipArchive's update mode
		// would rewrite the whole archive each time).
		internal void Write(string entryName, byte[] data)
		{
			reader?.Dispose();
			reader = null;
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			}
			crc ^= 0xFFFFFFFF;
			MemoryStream packed = new MemoryStream();
			using (DeflateStream z = new DeflateStream(packed, CompressionLevel.Fastest, true))
			{
				z.Write(data);
			}
			using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
			{
				BinaryWriter w = new BinaryWriter(fs);
				byte[] name = Encoding.UTF8.GetBytes(entryName);
				DateTime now = DateTime.Now;
				void Common()
				{
					w.Write((ushort)20);
					w.Write((ushort)0x0800);
					w.Write((ushort)8);
					w.Write((ushort)((now.Hour << 11) | (now.Minute << 5) | (now.Second / 2)));
					w.Write((ushort)(((now.Year - 1980) << 9) | (now.Month << 5) | now.Day));
					w.Write(crc);
					w.Write((uint)packed.Length);
					w.Write((uint)data.Length);
					w.Write((ushort)name.Length);
					w.Write((ushort)0);
				}
				uint offset = directoryOffset;
				fs.Position = offset;
				w.Write(0x04034b50u);
				Common();
				w.Write(name);
				packed.WriteTo(fs);
				directoryOffset = (uint)fs.Position;
				w = new BinaryWriter(directory);
				w.Write(0x02014b50u);
				w.Write((ushort)20);
				Common();
				w.Write(new byte[10]);
				w.Write(offset);
				w.Write(name);
				entries++;
				directory.WriteTo(fs);
				w = new BinaryWriter(fs);
				w.Write(0x06054b50u);
				w.Write(0u);
				w.Write(entries);
				w.Write(entries);
				w.Write((uint)directory.Length);
				w.Write(directoryOffset);
				w.Write((ushort)0);
				w.Flush();
				fs.SetLength(fs.Position);
			}
		}

		internal FolderInfo NewFolder(FolderInfo parent, string name, string containerClass)
		{
			FolderInfo f = new FolderInfo(this, folders.Count, containerClass, name);
			string text = (parent == null ? -1 : parent.Id) + "\n" + containerClass + "\n" + name;
			Write("folders/" + f.Id + ".txt", Encoding.UTF8.GetBytes(text));
			folders.Add(f);
			parent?.SubFolders.Add(f);
			return f;
		}

		public void Dispose()
		{
			reader?.Dispose();
			reader = null;
		}
	}

	public class MessageStore
	{
		readonly PersonalStorage pst;

		internal MessageStore(PersonalStorage pst)
		{
			this.pst = pst;
		}

		public void ChangeDisplayName(string name)
		{
			pst.Write("store.txt", Encoding.UTF8.GetBytes(name));
		}
	}

	public class FolderInfo
	{
		readonly PersonalStorage pst;
		internal readonly int Id;
		internal readonly List<FolderInfo> SubFolders = new List<FolderInfo>();
		internal readonly List<MessageInfo> Messages = new List<MessageInfo>();

		internal FolderInfo(PersonalStorage pst, int id, string containerClass, string name)
		{
			this.pst = pst;
			Id = id;
			ContainerClass = containerClass;
			DisplayName = name;
		}

		public string DisplayName { get; }
		public string ContainerClass { get; }
		public int ContentCount => Messages.Count;
		public bool HasSubFolders => SubFolders.Count > 0;

		public IList<FolderInfo> GetSubFolders() => SubFolders.ToList();

		public FolderInfo GetSubFolder(string name) => SubFolders.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));

		public FolderInfo AddSubFolder(string name) => AddSubFolder(name, "IPF.Note");

		public FolderInfo AddSubFolder(string name, string containerClass)
		{
			return pst.NewFolder(this, name, containerClass);
		}

		public void AddMessage(MapiMessage message)
		{
			MessageInfo info = new MessageInfo("messages/" + Id + "/" + (Messages.Count + 1).ToString("D8") + ".eml");
			MemoryStream eml = new MemoryStream();
			message.Mime.WriteTo(eml);
			pst.Write(info.EntryName, eml.ToArray());
			Messages.Add(info);
		}

		public MessageInfoCollection GetContents(int startIndex, int count) => new MessageInfoCollection(Messages.Skip(startIndex).Take(count));
	}

	public class MessageInfo
	{
		internal readonly string EntryName;

		internal MessageInfo(string entryName)
		{
			EntryName = entryName;
		}
	}

	public class MessageInfoCollection : IEnumerable<MessageInfo>
	{
		readonly List<MessageInfo> items;

		internal MessageInfoCollection(IEnumerable<MessageInfo> items)
		{
			this.items = items.ToList();
		}

		public IEnumerator<MessageInfo> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
	}
}
