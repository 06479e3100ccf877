// Stand-in for Microsoft Word's automation interface (Microsoft.Office.Interop.Word), for machines
// with neither Word nor COM. It holds only the members that src/Program.cs calls. A document is
// read as a WordprocessingML package (.docx): its main part word/document.xml, whose w:ins, w:del,
// w:moveFrom, w:moveTo, w:rPrChange and w:pPrChange elements are the tracked revisions. There is
// no window and nothing is ever saved.
using System;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel : int
    {
        wdAlertsNone = 0
    }

    public enum WdSaveOptions : int
    {
        wdDoNotSaveChanges = 0
    }

    public interface Application
    {
        WdAlertLevel DisplayAlerts { get; set; }
        bool ScreenUpdating { get; set; }
        Documents Documents { get; }
        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class ApplicationClass : Application
    {
        public WdAlertLevel DisplayAlerts { get; set; }
        public bool ScreenUpdating { get; set; } = true;
        public Documents Documents { get; } = new Documents();

        // 没有窗口，也没有要保存的内容
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Documents
    {
        static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        static readonly XName[] revisionNames = { w + "ins", w + "del", w + "moveFrom", w + "moveTo", w + "rPrChange", w + "pPrChange" };

        /// <summary>
        /// 只读打开文档，统计主文档部分(word/document.xml)中的修订；读不了的文件与Word一样抛出COMException
        /// </summary>
        public Document OpenNoRepairDialog(string FileName, bool ReadOnly)
        {
            try
            {
                using (ZipArchive package = ZipFile.OpenRead(FileName))
                using (var part = package.GetEntry("word/document.xml").Open())
                {
                    int count = XDocument.Load(part).Descendants().Count(e => revisionNames.Contains(e.Name));
                    return new Document(new Revisions(count));
                }
            }
            catch (Exception e)
            {
                throw new COMException("Word cannot open " + FileName + ": " + e.Message);
            }
        }
    }

    public class Document
    {
        public Document(Revisions revisions)
        {
            Revisions = revisions;
        }

        public Revisions Revisions { get; private set; }

        public void Activate() { }

        // 只读打开，不保存
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Revisions
    {
        public Revisions(int count)
        {
            Count = count;
        }

        public int Count { get; private set; }
    }
}
