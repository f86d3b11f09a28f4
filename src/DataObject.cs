/*
 * Supplies a clipboard data container and the helpers that name clipboard formats. DataFormats
 * turns ClipboardFormats enum values into names and Format pairs, in both directions. DataObject
 * keeps a table of data keyed by format name, and its Type and autoConvert overloads all forward
 * to the string-keyed members.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
namespace BelreRex
{
	 public class DataFormats
	 {
		 /// <summary>
		 /// Holds a fixed pair of format name and numeric id.
		 /// </summary>
		 public class Format
		 {
			int m_id;
			string m_name;
		 	public Format( string name, int id )
		 	{
		 		m_name = name;
		 		m_id =  id;
		 	}
		 	public string Name
		 	{
		 	 get{
		 	   return m_name;
		 	  }
		 	}
		 	public int Id
		 	{
		 	 get{
		 	   return m_id;
		 	  }
		 	}
		 }
		public static readonly string Bitmap = ClipboardFormats.Bitmap.ToString();
		public static readonly string Dib = ClipboardFormats.Dib.ToString();
		public static readonly string Dif = ClipboardFormats.Dif.ToString();
		public static readonly string OemText = ClipboardFormats.OemText.ToString();
		public static readonly string Palette = ClipboardFormats.Palette.ToString();
		public static readonly string PenData = ClipboardFormats.PenData.ToString();
		public static readonly string Riff = ClipboardFormats.Riff.ToString();
		public static readonly string SymbolicLink = ClipboardFormats.SymbolicLink.ToString();
		public static readonly string Text = ClipboardFormats.Text.ToString();
		public static readonly string Tiff = ClipboardFormats.Tiff.ToString();
		public static readonly string UnicodeText = ClipboardFormats.UnicodeText.ToString();
		public static readonly string WaveAudio = ClipboardFormats.WaveAudio.ToString();
		
		public static Format GetFormat(int id)
		{
			try
			{
				// An id with no named enum member still casts, and ToString then gives its number
				// as the name.
				return new Format(((ClipboardFormats)id).ToString(),id);
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// Looks up a public static field of the enum with the given name, so the name must match a
		/// member exactly, case included. An unknown name makes GetField return null, and the
		/// failure is rethrown as a general exception.
		/// </summary>
		public static Format GetFormat( string format )
		{
			try
			{
				// This value is used only to reach the enum's Type for reflection.
				ClipboardFormats myFormat = 0;
				return new Format(format,(int) myFormat.GetType().GetField(format, BindingFlags.Public | BindingFlags.Static).GetValue(myFormat));
			}
			catch
			{
				throw new Exception("Resolving Clipboard typue failed");
			}
		}
 	 }
  public class DataObject : IDataObject
  {
  		/// <summary>
  		/// Maps a format name to its data, and each name holds at most one entry.
  		/// </summary>
  		private Hashtable m_data;
  		public DataObject( )
  		{
  			m_data = new Hashtable();
  		}
		public DataObject( string format, object data )
  		{
  			m_data = new Hashtable();
  			// The table is new, so this Add cannot hit a duplicate key.
  			m_data.Add(format,data);
  		}
		public object GetData(string format)
		{
			try
			{
				// The Hashtable indexer returns null for a missing key, so an absent format yields
				// null.
				return m_data[format];
			}
			catch
			{
				return null;
			}
		}
		public bool GetDataPresent(string format)
		{
			return m_data.ContainsKey(format);
		}
		public void SetData(string format, object data)
		{
			// Setting a format that is already stored replaces its data.
			m_data[format] = data;
		}
		// The other members keep their data in the same table: a type stands for its full name,
		// and autoConvert is not used.
		public object GetData(string format, bool autoConvert)
		{
			return GetData(format);
		}
		public object GetData(Type format)
		{
			return GetData(format.FullName);
		}
		public bool GetDataPresent(string format, bool autoConvert)
		{
			return GetDataPresent(format);
		}
		public bool GetDataPresent(Type format)
		{
			return GetDataPresent(format.FullName);
		}
		public string[] GetFormats()
		{
			// Hashtable keeps no order, so the order of the returned names is not fixed.
			string[] formats = new string[m_data.Count];
			m_data.Keys.CopyTo(formats, 0);
			return formats;
		}
		public string[] GetFormats(bool autoConvert)
		{
			return GetFormats();
		}
		public void SetData(object data)
		{
			// The data is keyed by the full name of its runtime type, so GetData(typeof(T)) finds
			// it only when T is that exact type.
			SetData(data.GetType(), data);
		}
		public void SetData(Type format, object data)
		{
			SetData(format.FullName, data);
		}
		public void SetData(string format, bool autoConvert, object data)
		{
			SetData(format, data);
		}
	}
}
