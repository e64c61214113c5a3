// Stand-in for the server's file type finder (Oris.File_type_finder): reads type, pages, sizes and
// metadata of PDF, JPEG and TIFF files from the files themselves. Only the members that src/ calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Oris
{
	public class Size_mm
	{
		public double m_x;
		public double m_y;
	}

	public class FiTyFi_info
	{
		public string m_file_type;
		public string m_file_subtype;
		public string m_file_colorspace;
		public int m_size_pix_x;
		public int m_size_pix_y;
		public int m_num_pages;
		public string m_meta_file_title;
		public string m_meta_file_author;
		public string m_file_creator_tool;
		public string m_file_create_date;
		public string m_pdf_version;
		public List<Size_mm> m_page_sizes_mm = new List<Size_mm>();
	}

	public class File_type_finder
	{
		private const double k_mm_per_inch = 25.4;

		/// <summary>Fills p_info for a PDF, JPEG or TIFF file; another file leaves its type null.</summary>
		public static void query_one_file_basic(string p_filename, int p_options, FiTyFi_info p_info)
		{
			byte[] data = File.ReadAllBytes(p_filename);
			if (data.Length > 4 && Encoding.ASCII.GetString(data, 0, 5) == "%PDF-") query_pdf(Encoding.GetEncoding(28591).GetString(data), p_info);
			else if (data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8) query_jpeg(data, p_info);
			else if (data.Length > 8 && (data[0] == 'I' && data[1] == 'I' || data[0] == 'M' && data[1] == 'M'))
			{
				p_info.m_file_type = "TIFF";
				query_tiff(data, 0, p_info);
			}
		}

		private static void query_pdf(string p_text, FiTyFi_info p_info)
		{
			p_info.m_file_type = "PDF";
			p_info.m_pdf_version = Regex.Match(p_text, @"^%PDF-(\d+\.\d+)").Groups[1].Value;
			p_info.m_meta_file_title = pdf_string(p_text, "Title");
			p_info.m_meta_file_author = pdf_string(p_text, "Author");
			p_info.m_file_creator_tool = pdf_string(p_text, "Creator");
			p_info.m_file_create_date = pdf_string(p_text, "CreationDate");
			// A page without a MediaBox of its own inherits the first one, that of its page tree.
			Match first_box = Regex.Match(p_text, @"/MediaBox\s*\[([^\]]*)\]");
			foreach (Match obj in Regex.Matches(p_text, @"\bobj\b(.*?)\bendobj\b", RegexOptions.Singleline))
			{
				string body = obj.Groups[1].Value;
				if (!Regex.IsMatch(body, @"/Type\s*/Page(?![a-zA-Z])")) continue;
				Match box = Regex.Match(body, @"/MediaBox\s*\[([^\]]*)\]");
				if (!box.Success) box = first_box;
				var size = new Size_mm();
				if (box.Success)
				{
					string[] v = box.Groups[1].Value.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
					size.m_x = (double.Parse(v[2], CultureInfo.InvariantCulture) - double.Parse(v[0], CultureInfo.InvariantCulture)) * k_mm_per_inch / 72;
					size.m_y = (double.Parse(v[3], CultureInfo.InvariantCulture) - double.Parse(v[1], CultureInfo.InvariantCulture)) * k_mm_per_inch / 72;
				}
				p_info.m_page_sizes_mm.Add(size);
			}
			p_info.m_num_pages = p_info.m_page_sizes_mm.Count;
		}

		private static string pdf_string(string p_text, string p_key)
		{
			Match match = Regex.Match(p_text, "/" + p_key + @"\s*\(((?:\\.|[^\\)])*)\)");
			return match.Success ? Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1") : null;
		}

		private static void query_jpeg(byte[] p_data, FiTyFi_info p_info)
		{
			p_info.m_file_type = "JPEG";
			p_info.m_num_pages = 1;
			double dpi_x = 72, dpi_y = 72;
			int pos = 2;
			while (pos + 4 <= p_data.Length && p_data[pos] == 0xFF)
			{
				int marker = p_data[pos + 1];
				int length = p_data[pos + 2] << 8 | p_data[pos + 3];
				int body = pos + 4;
				if (marker == 0xE0 && Encoding.ASCII.GetString(p_data, body, 5) == "JFIF\0" && p_data[body + 7] != 0)
				{
					// density units 1: dots per inch, 2: dots per cm
					double factor = p_data[body + 7] == 2 ? 2.54 : 1;
					dpi_x = (p_data[body + 8] << 8 | p_data[body + 9]) * factor;
					dpi_y = (p_data[body + 10] << 8 | p_data[body + 11]) * factor;
				}
				else if (marker == 0xE1 && Encoding.ASCII.GetString(p_data, body, 6) == "Exif\0\0")
				{
					var exif = new FiTyFi_info();
					query_tiff(p_data, body + 6, exif);
					p_info.m_meta_file_title = exif.m_meta_file_title;
					p_info.m_meta_file_author = exif.m_meta_file_author;
					p_info.m_file_creator_tool = exif.m_file_creator_tool;
					p_info.m_file_create_date = exif.m_file_create_date;
				}
				else if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					p_info.m_size_pix_y = p_data[body + 1] << 8 | p_data[body + 2];
					p_info.m_size_pix_x = p_data[body + 3] << 8 | p_data[body + 4];
					int components = p_data[body + 5];
					p_info.m_file_colorspace = components == 1 ? "GRAY" : components == 4 ? "CMYK" : "RGB";
					break;
				}
				pos += 2 + length;
			}
			p_info.m_page_sizes_mm.Add(new Size_mm { m_x = p_info.m_size_pix_x * k_mm_per_inch / dpi_x, m_y = p_info.m_size_pix_y * k_mm_per_inch / dpi_y });
		}

		/// <summary>Reads the TIFF structure that starts at p_start: every image file directory is a page.</summary>
		private static void query_tiff(byte[] p_data, int p_start, FiTyFi_info p_info)
		{
			bool little = p_data[p_start] == 'I';
			Func<int, int, long> read = (offset, size) =>
			{
				long value = 0;
				for (int i = 0; i < size; i++) value |= (long)p_data[p_start + offset + i] << (8 * (little ? i : size - 1 - i));
				return value;
			};
			long ifd = read(4, 4);
			while (ifd != 0 && p_start + ifd + 2 <= p_data.Length)
			{
				var tags = new Dictionary<int, Tuple<int, long, long>>();   // tag -> type, count, value or offset
				int count = (int)read((int)ifd, 2);
				for (int i = 0; i < count; i++)
				{
					int entry = (int)ifd + 2 + 12 * i;
					int type = (int)read(entry + 2, 2);
					tags[(int)read(entry, 2)] = Tuple.Create(type, read(entry + 4, 4), type == 3 ? read(entry + 8, 2) : read(entry + 8, 4));
				}
				Func<int, long> number = tag => tags.ContainsKey(tag) ? tags[tag].Item3 : 0;
				Func<int, double> rational = tag => tags.ContainsKey(tag) && read((int)tags[tag].Item3 + 4, 4) != 0
					? (double)read((int)tags[tag].Item3, 4) / read((int)tags[tag].Item3 + 4, 4) : 72;
				Func<int, string> text = tag => !tags.ContainsKey(tag) || tags[tag].Item2 <= 4 ? null
					: Encoding.ASCII.GetString(p_data, p_start + (int)tags[tag].Item3, (int)tags[tag].Item2).TrimEnd('\0');
				if (p_info.m_num_pages++ == 0)
				{
					p_info.m_size_pix_x = (int)number(256);
					p_info.m_size_pix_y = (int)number(257);
					long photometric = number(262);
					p_info.m_file_colorspace = photometric <= 1 ? "GRAY" : photometric == 5 ? "CMYK" : "RGB";
					p_info.m_meta_file_title = text(269);
					p_info.m_meta_file_author = text(315);
					p_info.m_file_creator_tool = text(305);
					p_info.m_file_create_date = text(306);
				}
				// resolution unit 3: per cm
				double factor = number(296) == 3 ? 2.54 : 1;
				p_info.m_page_sizes_mm.Add(new Size_mm
				{
					m_x = number(256) * k_mm_per_inch / (rational(282) * factor),
					m_y = number(257) * k_mm_per_inch / (rational(283) * factor),
				});
				ifd = read((int)ifd + 2 + 12 * count, 4);
			}
		}
	}
}
