// Stands in for the app's web site backend: its database (db.json in the data folder, started from
// seed.json) and the files under ftp/html/wordpress that the seed names, made on first start.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace WpServer
{
    class Store
    {
        static readonly JsonSerializerOptions json = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly string file;
        public JsonObject Db { get; }
        public string FtpRoot { get; }
        // What the web site shows as its root; FTP sees it as /html/wordpress.
        public string WebRoot { get; }
        public const string FtpWebPrefix = "/html/wordpress";

        public Store(string dataDir)
        {
            Directory.CreateDirectory(dataDir);
            file = Path.Combine(dataDir, "db.json");
            FtpRoot = Path.Combine(dataDir, "ftp");
            WebRoot = FtpRoot + FtpWebPrefix;
            Directory.CreateDirectory(WebRoot);
            if (!File.Exists(file))
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), file);
            }
            Db = JsonNode.Parse(File.ReadAllText(file)).AsObject();
            foreach (var entry in Db["files"].AsObject())
            {
                string path = Path.Combine(WebRoot, entry.Key);
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, MakeFile(entry.Value));
                }
            }
        }

        public string Key => (string)Db["encode_string"];

        public void Save()
        {
            File.WriteAllText(file, Db.ToJsonString(json));
        }

        // A table of what the app sent (results, start dates, devices, uploads), made when first used.
        public JsonObject Table(string name)
        {
            if (Db[name] == null)
            {
                Db[name] = new JsonObject();
            }
            return Db[name].AsObject();
        }

        public static string ToJson(JsonNode node)
        {
            return node.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }

        static byte[] MakeFile(JsonNode spec)
        {
            switch ((string)spec["kind"])
            {
                case "base64":
                    return Convert.FromBase64String((string)spec["data"]);
                case "pdf":
                    return Pdf((string)spec["text"]);
                case "mp4":
                    return Mp4((int)spec["size"]);
                case "zip":
                    return Zip((string)spec["html"]);
            }
            throw new InvalidDataException("unknown file kind " + spec["kind"]);
        }

        // One page with one line of text, the cross-reference table counted out.
        static byte[] Pdf(string text)
        {
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            string stream = "BT /F1 24 Tf 72 760 Td (" + text + ") Tj ET";
            objects[3] = "<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        // An ftyp box and an mdat box filled up to the size asked for.
        static byte[] Mp4(int size)
        {
            var data = new byte[size];
            byte[] ftyp = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'i', (byte)'s', (byte)'o', (byte)'m', 0, 0, 2, 0, (byte)'i', (byte)'s', (byte)'o', (byte)'m', (byte)'m', (byte)'p', (byte)'4', (byte)'1' };
            ftyp.CopyTo(data, 0);
            int mdat = size - 24;
            data[24] = (byte)(mdat >> 24);
            data[25] = (byte)(mdat >> 16);
            data[26] = (byte)(mdat >> 8);
            data[27] = (byte)mdat;
            Encoding.ASCII.GetBytes("mdat").CopyTo(data, 28);
            for (int i = 32; i < size; i++)
            {
                data[i] = (byte)(i * 31 % 251);
            }
            return data;
        }

        static byte[] Zip(string html)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                using (var w = new StreamWriter(zip.CreateEntry("index.html").Open()))
                {
                    w.Write(html);
                }
            }
            return ms.ToArray();
        }
    }
}
