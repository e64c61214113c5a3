// Stand-in for the raster program auto.exe that lies beside ctw_maintenance.exe. A renderer is not
// rebuilt: this reads the one argument that Auto_cmdline builds ("INPUT" /QUALIFIERS/OUT="OUTPUT"),
// fails when the input is missing, writes blank placeholder images where the renderer writes its
// output, and answers /QUERY/SEPARATIONS with the separations found in the input.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Oris;

class Auto
{
	static int Main(string[] args)
	{
		string cmdline = String.Join(" ", args);
		var input = Regex.Match(cmdline, "^\\s*\"([^\"]*)\"");
		var output = Regex.Match(cmdline, "/OUT=\"([^\"]*)\"\\s*$");
		if (!input.Success || !output.Success)
		{
			Console.Error.WriteLine("auto: expected \"INPUT\" /QUALIFIERS/OUT=\"OUTPUT\"");
			return 2;
		}
		string input_file = input.Groups[1].Value;
		string output_file = output.Groups[1].Value;
		if (!File.Exists(input_file))
		{
			Console.Error.WriteLine("auto: " + input_file + ": no such file");
			return 1;
		}
		var info = new FiTyFi_info();
		File_type_finder.query_one_file_basic(input_file, 0, info);
		string blank_jpg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blank.jpg");
		if (cmdline.Contains("/SPTILES="))
		{
			// deep zoom: the tile folder OUTPUT (one level, one tile) and its descriptor OUTPUT.xml
			Directory.CreateDirectory(Path.Combine(output_file, "0"));
			File.Copy(blank_jpg, Path.Combine(output_file, "0", "0_0.jpg"), true);
			File.WriteAllText(output_file + ".xml", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
				+ "<Image TileSize=\"256\" Overlap=\"1\" Format=\"jpg\" xmlns=\"http://schemas.microsoft.com/deepzoom/2008\">"
				+ "<Size Width=\"" + info.m_size_pix_x + "\" Height=\"" + info.m_size_pix_y + "\"/></Image>\n");
		}
		else
		{
			string placeholder = cmdline.Contains("/WRITE=(TIFF") ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blank.tif") : blank_jpg;
			// Without a page selection each page of a document gets a file of its own: OUTPUT001.ext, ...
			if (!cmdline.Contains("/PARSE_PAGE=") && info.m_num_pages > 1)
			{
				string stem = Path.Combine(Path.GetDirectoryName(output_file), Path.GetFileNameWithoutExtension(output_file));
				for (int page = 1; page <= info.m_num_pages; page++)
					File.Copy(placeholder, stem + page.ToString("D3") + Path.GetExtension(output_file), true);
			}
			else
			{
				File.Copy(placeholder, output_file, true);
			}
		}
		var query = Regex.Match(cmdline, "/SEPARATIONS=\\([^/]*HEADER=\"([^\"]*)\",TRAILER=\"([^\"]*)\"\\)");
		if (query.Success)
		{
			Console.WriteLine(query.Groups[1].Value);
			Console.WriteLine("Cyan\nMagenta\nYellow\nBlack");
			if (info.m_file_type == "PDF")
			{
				string text = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(input_file));
				foreach (Match separation in Regex.Matches(text, @"/Separation\s*/([^\s/\[\]()<>]+)\s*/(\w+)"))
				{
					// #xx in a PDF name is the character of that hex code
					string name = Regex.Replace(separation.Groups[1].Value, "#([0-9A-Fa-f]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
					Console.WriteLine("\"" + name + "\", " + separation.Groups[2].Value);
				}
			}
			Console.WriteLine(query.Groups[2].Value);
		}
		return 0;
	}
}
