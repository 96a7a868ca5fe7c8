using System;
using System.IO;
using System.Text;

namespace FlpExtractor;

// Parser for .flp project files. An FLP is a tagged binary format:
// a fixed header, then tagged events (byte tag, then a fixed-size value
// or a 7-bit-varint length).
// Project metadata lives in event 208, which itself holds nested
// events (title, author, comments...), followed by an inline copy
// of the "time worked" timestamp event.
internal static class FlpParser
{
	private const int EvVersion = 199;
	private const int EvTitle = 194;
	private const int EvComment = 195;
	private const int EvUrl = 197;
	private const int EvGenre = 206;
	private const int EvAuthor = 207;
	private const int EvTimestamp = 237;
	private const int EvContainer = 208;
	private const int MaxContainerBytes = 1 << 20;
	private const int MaxTextBytes = 8 << 20;

	// Codepage 1252, used by Decode for ANSI-era text, is only available once this provider is registered.
	static FlpParser()
	{
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
	}

	/// <summary>
	/// The sharing flags let a project be read while another program still has it open for writing
	/// or deleting.
	/// </summary>
	public static FlpInfo Parse(string path)
	{
		using var fs = new FileStream(path, FileMode.Open, FileAccess.Read,
			FileShare.ReadWrite | FileShare.Delete, 64 * 1024);
		return Parse(fs);
	}

	public static FlpInfo Parse(Stream s)
	{
		byte[] header = ReadExact(s, 8);
		if (header == null || header[0] != 'F' || header[1] != 'L' || header[2] != 'h' || header[3] != 'd')
			throw new FlpFormatException(Loc.T("err_notflp"));
		uint hdrLen = BitConverter.ToUInt32(header, 4);
		// The header length must be between 6 and 4096 and fit in the file, or the file is
		// rejected before seeking.
		if (hdrLen < 6 || hdrLen > 4096 || s.Position + hdrLen > s.Length)
			throw new FlpFormatException(Loc.T("err_header"));
		s.Seek(hdrLen, SeekOrigin.Current);

		byte[] dataHdr = ReadExact(s, 8);
		if (dataHdr == null || dataHdr[0] != 'F' || dataHdr[1] != 'L' || dataHdr[2] != 'd' || dataHdr[3] != 't')
			throw new FlpFormatException(Loc.T("err_data"));
		long dataLen = BitConverter.ToUInt32(dataHdr, 4);
		// A data length past the end of the file is clamped, so a truncated file still yields the
		// events it holds.
		long end = Math.Min(s.Length, s.Position + dataLen);

		var r = new Raw { Info = new FlpInfo() };
		Scan(s, end, r, 0);

		FlpInfo info = r.Info;
		// Text events come in two widths: ANSI-era projects store
		// codepage-1252 bytes, Unicode-era ones store UTF-16.
		bool unicode = UsesUnicode(info.FlVersion);
		info.InfoText = Normalize(Decode(r.Comment, unicode));
		info.Title = Decode(r.Title, unicode).Trim();
		info.Url = Decode(r.Url, unicode).Trim();
		info.Genre = Decode(r.Genre, unicode).Trim();
		info.Author = Decode(r.Author, unicode).Trim();
		return info;
	}

	// Versions from 11.5 on store text as UTF-16; older ones use
	// codepage 1252. An unknown version is treated as UTF-16.
	private static bool UsesUnicode(string version)
	{
		if (string.IsNullOrEmpty(version)) return true;
		string[] p = version.Split('.');
		// An unreadable major counts as UTF-16; a missing or unreadable minor counts as 0, so "11"
		// is ANSI and "11.5.2" is UTF-16.
		if (!int.TryParse(p[0], out int major)) return true;
		int minor = 0;
		if (p.Length > 1) int.TryParse(p[1], out minor);
		return major > 11 || (major == 11 && minor >= 5);
	}

	private static void Scan(Stream s, long end, Raw r, int depth)
	{
		while (s.Position < end)
		{
			int tag = s.ReadByte();
			if (tag < 0) break;

			long len;
			if (tag < 64)
				len = 1;
			else if (tag < 128)
				len = 2;
			else if (tag < 192)
				len = 4;
			else
			{
				// Varint: 7 bits per byte, least significant group first.
				len = 0;
				int shift = 0;
				while (true)
				{
					int b = s.ReadByte();
					if (b < 0) { len = -1; break; }
					len |= (long)(b & 0x7F) << shift;
					shift += 7;
					if ((b & 0x80) == 0) break;
					// At most six length bytes are accepted; a longer or cut-off length ends the
					// scan.
					if (shift > 35) { len = -1; break; }
				}
				if (len < 0) break;
			}
			// An event running past the end stops the scan rather than being skipped.
			if (s.Position + len > end) break;

			// Only a top-level 208 is unpacked; 18 is the smallest size that can hold the inline
			// timestamp of tag, size byte and two doubles.
			bool isContainer = tag == EvContainer && depth == 0
				&& len >= 18 && len <= MaxContainerBytes;
			bool isText = tag == EvVersion
				|| tag == EvTitle || tag == EvComment || tag == EvUrl
				|| tag == EvGenre || tag == EvAuthor
				|| (tag == EvTimestamp && len == 16 && !r.GotTime);

			// Other events, and text over the cap, are skipped by seeking without being read.
			if (!isContainer && !(isText && len <= MaxTextBytes))
			{
				s.Seek(len, SeekOrigin.Current);
				continue;
			}

			// Both caps keep len within int range here.
			byte[] data = ReadExact(s, (int)len);
			if (data == null) break;

			if (isContainer)
			{
				ScanContainer(data, r);
				continue;
			}

			switch (tag)
			{
				case EvVersion:
					// The first readable top-level version wins.
					if (depth == 0 && r.Info.FlVersion.Length == 0)
						r.Info.FlVersion = AsciiVersion(data);
					break;
				case EvTitle: r.Title = data; break;
				case EvComment: r.Comment = data; break;
				case EvUrl: r.Url = data; break;
				case EvGenre: r.Genre = data; break;
				case EvAuthor: r.Author = data; break;
				case EvTimestamp:
					if (depth == 0) r.GotTime = ReadTimestamp(data, r.Info);
					break;
			}
		}
	}

	// Event 208 holds the project info as nested events, followed by
	// an inline copy of the timestamp event.
	private static void ScanContainer(byte[] data, Raw r)
	{
		// Locate the inline timestamp rather than trusting a fixed
		// offset.
		int tsAt = -1;
		for (int i = 0; i + 18 <= data.Length; i++)
		{
			if (data[i] == EvTimestamp && data[i + 1] == 16)
			{
				double oa = BitConverter.ToDouble(data, i + 2);
				double days = BitConverter.ToDouble(data, i + 10);
				// The first candidate with both values in range is taken as the timestamp.
				if (oa > 25569 && oa < 73050 && days >= 0 && days < 36500)
				{
					tsAt = i;
					break;
				}
			}
		}
		// Without a timestamp the nested text is ignored entirely.
		if (tsAt < 0) return;
		if (!r.GotTime)
		{
			var tsOnly = new byte[16];
			Buffer.BlockCopy(data, tsAt + 2, tsOnly, 0, 16);
			r.GotTime = ReadTimestamp(tsOnly, r.Info);
		}

		var inner = new Raw { Info = new FlpInfo() };
		// Only bytes before the timestamp are scanned, into a separate result, so nested version
		// and time never reach the outer one.
		using (var ms = new MemoryStream(data, 0, tsAt, false))
			Scan(ms, tsAt, inner, 1);

		// A top-level value is replaced only when missing or at most 2 bytes, such as a lone
		// UTF-16 terminator.
		if (r.Title == null || r.Title.Length <= 2) r.Title = inner.Title ?? r.Title;
		if (r.Comment == null || r.Comment.Length <= 2) r.Comment = inner.Comment ?? r.Comment;
		if (r.Url == null || r.Url.Length <= 2) r.Url = inner.Url ?? r.Url;
		if (r.Genre == null || r.Genre.Length <= 2) r.Genre = inner.Genre ?? r.Genre;
		if (r.Author == null || r.Author.Length <= 2) r.Author = inner.Author ?? r.Author;
	}

	private static string AsciiVersion(byte[] data)
	{
		var sb = new StringBuilder();
		foreach (byte b in data)
		{
			if (b == 0) break;
			if (b < 32 || b > 126) return "";
			sb.Append((char)b);
		}
		string v = sb.ToString().Trim();
		return v.Length > 0 && char.IsDigit(v[0]) ? v : "";
	}

	private static bool ReadTimestamp(byte[] d, FlpInfo info)
	{
		double oa = BitConverter.ToDouble(d, 0);
		double days = BitConverter.ToDouble(d, 8);
		bool validDate = !double.IsNaN(oa) && oa > 25569 && oa < 73050;
		bool validDays = !double.IsNaN(days) && !double.IsInfinity(days)
			&& days >= 0 && days < 36500;

		if (validDate)
		{
			// A date that FromOADate rejects leaves Started unchanged.
			try { info.Started = DateTime.FromOADate(oa); } catch { }
		}
		// Returning false leaves GotTime unset, so a later copy can still supply the time.
		if (!validDays || (!validDate && days < 1e-6)) return false;

		// The value counts days: 0.5 becomes 12 hours.
		info.TimeWorked = TimeSpan.FromTicks((long)Math.Round(days * TimeSpan.TicksPerDay));
		info.HasTime = true;
		return true;
	}

	private static string Decode(byte[] raw, bool unicode)
	{
		if (raw == null || raw.Length == 0) return "";
		string s;
		// Odd-length data cannot be UTF-16 and is decoded as codepage 1252.
		if ((unicode || LooksUtf16(raw)) && raw.Length % 2 == 0)
			s = Encoding.Unicode.GetString(raw);
		else
			s = Encoding.GetEncoding(1252).GetString(raw);
		return s.TrimEnd('\0');
	}

	// Used when the format version does not reveal the text encoding:
	// a UTF-16 stream is overwhelmingly a NUL every other byte.
	private static bool LooksUtf16(byte[] raw)
	{
		if (raw.Length < 4 || raw.Length % 2 != 0) return false;
		int nuls = 0;
		for (int i = 1; i < raw.Length; i += 2)
			if (raw[i] == 0) nuls++;
		// Example: 10 bytes have 5 odd positions and need at least 3 NULs.
		return nuls >= raw.Length / 2 * 0.6;
	}

	private static string Normalize(string s)
	{
		if (string.IsNullOrEmpty(s)) return "";
		s = s.Replace("\r\n", "\n").Replace('\r', '\n');
		return s.Trim('\n', ' ', '\t', '\0');
	}

	private static byte[] ReadExact(Stream s, int count)
	{
		var buf = new byte[count];
		int read = 0;
		while (read < count)
		{
			int n = s.Read(buf, read, count - read);
			// A short read returns null, which every caller treats as truncation.
			if (n <= 0) return null;
			read += n;
		}
		return buf;
	}

	private sealed class Raw
	{
		public FlpInfo Info;
		public byte[] Title, Comment, Url, Genre, Author;
		public bool GotTime;
	}
}
