/*
 * Loads a whole INI file into memory when it is opened, using the Win32 GetPrivateProfileString
 * call, and exposes it as named sections that each act as a string-to-string dictionary. Open
 * checks that the file exists, and the constructor then lists the section names, lists each
 * section's keys and reads each value with its own call, filling SectionsCollection in that order.
 * Create skips all reading and starts with no sections. Every native read allocates an unmanaged
 * buffer sized to the file's length in bytes, decodes it as ANSI text and frees it in a finally
 * block.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Brarovo.Deployment
{
	internal class IniFile
	{
		/// <summary>
		/// Imported with the default ANSI character set, which matches the PtrToStringAnsi decoding
		/// below; passing null for the section or key makes the call list names instead of reading
		/// a value.
		/// </summary>
		[DllImport("kernel32")]
		private static extern int GetPrivateProfileString(string section, string key, string def, IntPtr retVal, int size, string filePath);

		/// <summary>
		/// Listing calls return names separated by NUL characters, so splitting on this yields one
		/// name per element.
		/// </summary>
		private const char SectionSplitter = '\0';

		public string FileName { get; private set; }

		public SectionsCollection Sections
		{
			get { return sectionsCollection; }
		}

		readonly SectionsCollection sectionsCollection = new SectionsCollection();

		private IniFile(string fileName, bool newFile)
		{
			FileName = fileName;

			// A new file is never read, so Create accepts a path that does not exist yet.
			if (!newFile)
			{
				ReadAllIniFileData();
			}
		}

		public static IniFile Open(string fileName)
		{
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("File does not exist.", fileName);
			}

			return new IniFile(fileName, false);
		}

		public static IniFile Create(string fileName)
		{
			return new IniFile(fileName, true);
		}

		public void Save()
		{
		}

		private void ReadAllIniFileData()
		{
			IEnumerable<string> sections = ReadAllSections();

			foreach (string sectionName in sections)
			{
				Section section = Sections.Add(sectionName);

				IEnumerable<string> keys = ReadAllKeysBySection(section.Name);

				foreach (string key in keys)
				{
					string keyValue = GetValueBySectionAndKey(section.Name, key);

					section.Add(key, keyValue);
				}
			}
		}

		private string GetValueBySectionAndKey(string section, string key)
		{
			// The file's byte length sets the buffer size, and the int cast requires that length
			// to fit in 32 bits.
			int capacity = (int) GetFileSize(FileName);
			IntPtr retVal = IntPtr.Zero;
			string value = string.Empty;
			try
			{
				retVal = Marshal.AllocCoTaskMem(capacity);
				// With a null default, a missing key leaves nothing in the buffer. Size counts the
				// copied characters without the terminating NUL, so the whole count is kept here.
				int size = GetPrivateProfileString(section, key, null, retVal, capacity, FileName);

				// When size is 0 the value stays string.Empty, so an empty value and a missing key
				// read the same.
				if (size > 0)
				{
					value = Marshal.PtrToStringAnsi(retVal, size);
				}
			}
			finally
			{
				if (retVal != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(retVal);
				}
			}
			return value;
		}

		private IEnumerable<string> ReadAllSections()
		{
			int capacity = (int) GetFileSize(FileName);
			string value = string.Empty;
			IntPtr retVal = Marshal.AllocCoTaskMem(capacity);
			try
			{
				// Null section and key request all section names. For sections a and b the buffer
				// holds a\0b\0\0 and size is 4; dropping one character leaves a\0b, which splits
				// into a and b.
				int size = GetPrivateProfileString(null, null, null, retVal, capacity, FileName);
				if (size > 0)
				{
					value = Marshal.PtrToStringAnsi(retVal, size - 1);
				}
			}
			finally
			{
				if (retVal != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(retVal);
				}
			}
			return value.Split(SectionSplitter);
		}

		private IEnumerable<string> ReadAllKeysBySection(string section)
		{
			int capacity = (int)GetFileSize(FileName);
			string value = string.Empty;
			IntPtr retVal = Marshal.AllocCoTaskMem(capacity);
			try
			{
				// Uses the same list format as ReadAllSections, but returns the key names of one
				// section.
				int size = GetPrivateProfileString(section, null, null, retVal, capacity, FileName);
				if (size > 0)
				{
					value = Marshal.PtrToStringAnsi(retVal, size - 1);
				}
			}
			finally
			{
				if (retVal != IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(retVal);
				}
			}
			return value.Split(SectionSplitter);
		}


		private static long GetFileSize(string fileName)
		{
			return new FileInfo(fileName).Length;
		}

		/// <summary>
		/// Holds one INI section as a name plus a key/value dictionary. Add throws on a key that is
		/// already present, while the indexer setter overwrites it.
		/// </summary>
		public class Section : IDictionary<string, string>
		{
			public string Name {get; private set;}

			private Dictionary<string, string> KeysValues
			{
				get { return keysValues; }
			}

			readonly Dictionary<string, string> keysValues = new Dictionary<string, string>();

			public Section(string name)
			{
				Name = name;
			}

			public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
			{
				return KeysValues.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			/// <summary>
			/// The pair-based ICollection members are implemented explicitly and forward to the
			/// dictionary's own implementation, so they can only be reached through an interface
			/// reference.
			/// </summary>
			void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
			{
				((IDictionary<string,string>) KeysValues).Add(item);
			}

			public void Clear()
			{
				KeysValues.Clear();
			}

			bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
			{
				return ((IDictionary<string, string>) KeysValues).Contains(item);
			}

			void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
			{
				((IDictionary<string, string>) KeysValues).CopyTo(array, arrayIndex);
			}

			bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
			{
				return ((IDictionary<string, string>) KeysValues).Remove(item);
			}

			public int Count
			{
				get { return KeysValues.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}

			public bool ContainsKey(string key)
			{
				return KeysValues.ContainsKey(key);
			}

			public void Add(string key, string value)
			{
				KeysValues.Add(key, value);
			}

			public bool Remove(string key)
			{
				return KeysValues.Remove(key);
			}

			public bool TryGetValue(string key, out string value)
			{
				return KeysValues.TryGetValue(key, out value);
			}

			public string this[string key]
			{
				get { return KeysValues[key]; }
				set { KeysValues[key] = value; }
			}

			/// <summary>
			/// Keys and Values return the dictionary's own live collections, not copies.
			/// </summary>
			public ICollection<string> Keys
			{
				get { return KeysValues.Keys; }
			}

			public ICollection<string> Values
			{
				get { return KeysValues.Values; }
			}
		}

		/// <summary>
		/// Stores sections keyed by name. Add(Section) uses the section's Name as the key, and the
		/// Contains and Remove overloads that take a Section look up by that name alone, so a
		/// different instance with the same name matches.
		/// </summary>
		public class SectionsCollection : ICollection<Section>
		{
			private Dictionary<string, Section> Sections
			{
				get { return sectionsDictionary; }
			}

			readonly Dictionary<string, Section> sectionsDictionary = new Dictionary<string, Section>();

			public IEnumerator<Section> GetEnumerator()
			{
				return Sections.Values.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			internal SectionsCollection()
			{
			}

			public Section this[string name]
			{
				get { return Sections[name]; }
				// The setter stores the section under the given name without checking it against
				// the section's Name.
				set { Sections[name] = value; }
			}

			public void Add(Section item)
			{
				Sections.Add(item.Name, item);
			}

			public Section Add(string name)
			{
				var value = new Section(name);
				Sections.Add(name, value);
				return value;
			}

			public void Clear()
			{
				Sections.Clear();
			}

			public bool Contains(Section item)
			{
				return Contains(item.Name);
			}

			public bool Contains(string name)
			{
				return Sections.ContainsKey(name);
			}

			public void CopyTo(Section[] array, int arrayIndex)
			{
				Sections.Values.CopyTo(array, arrayIndex);
			}

			public void CopyTo(string[] array, int arrayIndex)
			{
				Sections.Keys.CopyTo(array, arrayIndex);
			}

			public bool Remove(Section item)
			{
				return Remove(item.Name);
			}

			public bool Remove(string name)
			{
				return Sections.Remove(name);
			}

			public int Count
			{
				get { return Sections.Count; }
			}

			public bool IsReadOnly
			{
				get { return false; }
			}
		}
	}
}
