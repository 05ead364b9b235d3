using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TelneLix
{
    /// <summary>
    /// 章节说明：显示 Quota.ExtractExplain 取出的说明。
    /// ExtractExplain gives either the path of a .mht file (binary notes) or the note text itself,
    /// so an existing file is read and its HTML part shown as text; anything else is shown as is.
    /// The caller places the window near the mouse and deletes the file afterwards.
    /// </summary>
    public class ExplainPreview : Form
    {
        private TextBox txtExplain;

        public ExplainPreview(string file)
        {
            InitializeComponent();
            string text = File.Exists(file) ? HtmlToText(ReadMhtHtml(file)) : file;
            txtExplain.Text = text.Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            txtExplain.Select(0, 0);
        }

        private void InitializeComponent()
        {
            ClientSize = new Size(480, 320);
            txtExplain = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = SystemColors.Info };
            Controls.Add(txtExplain);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "章节说明";
        }

        /// <summary>
        /// The text/html part of a MIME (.mht) file, decoded from base64 or quoted-printable in its
        /// charset. A file without MIME headers is taken as HTML as it stands.
        /// </summary>
        private static string ReadMhtHtml(string file)
        {
            Encoding latin1 = Encoding.GetEncoding(28591);
            string mht = File.ReadAllText(file, latin1);
            Match boundary = Regex.Match(mht, @"boundary=""?(?<b>[^""\r\n;]+)", RegexOptions.IgnoreCase);
            string end = boundary.Success ? @"(?=\r?\n--" + Regex.Escape(boundary.Groups["b"].Value) + "|$)" : "$";
            Match part = Regex.Match(mht, @"Content-Type:\s*text/html(?<head>[\s\S]*?)\r?\n\r?\n(?<body>[\s\S]*?)" + end, RegexOptions.IgnoreCase);
            if (!part.Success)
                return File.ReadAllText(file, Encoding.Default);
            string head = part.Groups["head"].Value, body = part.Groups["body"].Value;
            byte[] bytes;
            if (Regex.IsMatch(head, @"Content-Transfer-Encoding:\s*base64", RegexOptions.IgnoreCase))
                bytes = Convert.FromBase64String(Regex.Replace(body, @"\s", ""));
            else if (Regex.IsMatch(head, @"Content-Transfer-Encoding:\s*quoted-printable", RegexOptions.IgnoreCase))
                bytes = latin1.GetBytes(Regex.Replace(Regex.Replace(body, @"=\r?\n", ""), "=([0-9A-Fa-f]{2})",
                    m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString()));
            else
                bytes = latin1.GetBytes(body);
            Match charset = Regex.Match(head, @"charset=""?(?<cs>[\w-]+)", RegexOptions.IgnoreCase);
            Encoding encoding = Encoding.Default;
            try
            {
                if (charset.Success) encoding = Encoding.GetEncoding(charset.Groups["cs"].Value);
            }
            catch (ArgumentException) { }
            return encoding.GetString(bytes);
        }

        private static string HtmlToText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style|head)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s*\r?\n\s*", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/h\d|/li)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]>", "\t", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", ""));
            return Regex.Replace(text, @"\n[ \t]*(\n[ \t]*)+", "\n").Trim();
        }
    }
}
