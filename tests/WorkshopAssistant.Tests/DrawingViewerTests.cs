/*
 * Drives the Document Search page and the PDF viewer through the shared app and checks what they
 * show against the in-process server's seeded documents. OpenSearch syncs once if the phone's
 * contract table lacks C100, then opens the search page filtered to C100 and Phase 1, and Search
 * types a name and taps Search. Document and Latest read the server's seed under its Sync lock, so
 * expected byte and revision counts come from the same store the app downloads from. The error
 * test removes a document from the seed and puts it back at its old index in a finally block, so
 * later tests see the seed unchanged.
 */
using System;
using System.Linq;
using System.Text;
using lansavik.WorkshopAssistant.Host;
using lansavik.WorkshopAssistant.Views.DocumentViewer;
using WorkshopServer;
using Xunit;

namespace lansavik.WorkshopAssistant.Tests
{
    /// <summary>J10 find and view a drawing, J11 annotate and save it back (documents 1B1 and 1B2 of C100 / Phase 1).</summary>
    public class DrawingViewerTests
    {
        /// <summary>The Document Search page as the main menu opens it, after a sync has filled the contract table.</summary>
        static Screen OpenSearch()
        {
            Screen s = AppFixture.Start();
            // The contract table is read on the main thread; once an earlier test has synced C100,
            // later calls skip the sync.
            if (!Phone.Main.Invoke(() => Database.Database.Contracts.Any(c => c.Name == "C100")))
            {
                s.Execute("toolbar Sync Now");
                // Waiting for C100 to appear and then for the Idle status means the pass has
                // finished before the search page opens, so its contract picker can offer C100.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => Phone.Main.Invoke(() => Database.Database.Contracts.Any(c => c.Name == "C100")), 30000));
                Assert.True(s.WaitFor("Sync status: Idle"));
            }
            // Open returns to the main view before pushing, so the screen holds only the search
            // page over the main view, whatever an earlier test left open.
            s = AppFixture.Open(() => new DocumentSearchView());
            // Each picker is found by the text it shows before a choice is made: "(none)" for the
            // contract, "[All]" for the phase.
            s.Execute($"pick {s.Find("(none)", "picker")} C100");
            s.Execute($"pick {s.Find("[All]", "picker")} Phase 1");
            return s;
        }

        static string Search(Screen s, string strName)
        {
            // Entries print their value in quotes, so the name entry is found by its quote mark
            // whether it is empty or still holds an earlier search.
            s.Execute($"type {s.Find("\"", "entry")} {strName}");
            return s.Execute($"tap {s.Find("Search", "button")}");
        }

        static DocumentRecord Document(string strName)
        {
            // Single fails the test if the seed holds no document of that name or more than one.
            lock (AppFixture.Store.Sync) return AppFixture.Store.Seed.Documents.Single(d => d.Name == strName);
        }

        static RevisionRecord Latest(DocumentRecord d)
        {
            // Ordering by Version takes the highest version, whatever order the revisions list
            // keeps.
            lock (AppFixture.Store.Sync) return d.Revisions.OrderBy(r => r.Version).Last();
        }

        [Fact]
        public void J10_SearchListsTheMatchingDocumentsAndATapOpensTheLatestRevision()
        {
            Screen s = OpenSearch();

            string strScreen = Search(s, "1B");
            // The row's size is the latest revision's byte length, so the expected text follows
            // whatever the seed and earlier saves left.
            Assert.Contains($"1B1 · C100 · Phase 1 · 1B1.pdf · {Latest(Document("1B1")).Bytes.Length} B", strScreen);
            Assert.Contains("1B2 · C100 · Phase 1 · 1B2.pdf", strScreen);

            Search(s, "ZZ9");
            // Find returns -1 when nothing matches, so this asserts that no row mentioning 1B is
            // listed for a name that matches nothing.
            Assert.Equal(-1, s.Find("1B", "row"));

            Search(s, "1B1");
            strScreen = s.Execute($"row {s.Find("1B1", "row")}");
            Assert.Contains("(DocumentViewerView)", strScreen);
            Assert.Contains($"PDF viewer, {Latest(Document("1B1")).Bytes.Length} bytes", strScreen);
        }

        [Fact]
        public void J11_AnnotationsAreSavedAsANewRevisionThatTheNextSearchAndDownloadReturn()
        {
            DocumentRecord d = Document("1B2");
            // d is the seed's live record, so the count is taken now and later reads of
            // d.Revisions see the revisions the server adds.
            int intRevisions = d.Revisions.Count;
            Screen s = OpenSearch();
            Search(s, "1B2");
            s.Execute($"row {s.Find("1B2", "row")}");
            int intViewer = s.Find("PDF viewer", "pdf");

            s.Execute($"type {intViewer} Add stiffener");
            s.Execute($"tap {intViewer}");
            // Tapping the viewer saves what was typed and asks how to save; "Yes, update code"
            // adds one revision holding the annotation text.
            Assert.Equal("Save Document", s.Dialog.Title);
            s.Answer("Yes, update code");
            Assert.Equal(intRevisions + 1, d.Revisions.Count);
            Assert.Contains("Add stiffener", Encoding.UTF8.GetString(Latest(d).Bytes));

            // A second save that keeps the code updates the revision just made, which downloads still return.
            s.Execute($"type {intViewer} Shop primer only");
            s.Execute($"tap {intViewer}");
            s.Answer("No, use existing");
            Assert.Equal(intRevisions + 1, d.Revisions.Count);
            Assert.Contains("Shop primer only", Encoding.UTF8.GetString(Latest(d).Bytes));

            s.Execute("back");
            Search(s, "1B2");
            // After back and a fresh search the download returns the latest revision, and the
            // viewer reports its length and both annotations typed in this test.
            Assert.Contains($"PDF viewer, {Latest(d).Bytes.Length} bytes, 2 annotation(s)", s.Execute($"row {s.Find("1B2", "row")}"));
        }

        [Fact]
        public void DownloadError_IsReportedAndTheViewerStaysEmpty()
        {
            Screen s = OpenSearch();
            Search(s, "1B1");
            DocumentRecord d = Document("1B1");
            int intIndex;
            // The index is kept so that the finally block can reinsert the document where it was,
            // leaving the seed's order as other tests expect.
            lock (AppFixture.Store.Sync)
            {
                intIndex = AppFixture.Store.Seed.Documents.IndexOf(d);
                AppFixture.Store.Seed.Documents.Remove(d);
            }
            try
            {
                // The row was listed by the search made before the removal, so tapping it asks the
                // server for a document it no longer has.
                s.Execute($"row {s.Find("1B1", "row")}");
                Dialog dlg = s.Dialog;
                Assert.Equal("Error", dlg.Title);
                Assert.StartsWith("There was an error downloading this document.", dlg.Message);
                Assert.Contains("Document not found", dlg.Message);
                s.Answer("OK");
                // After the error is dismissed the viewer shows that no document is loaded.
                Assert.Contains("PDF viewer, no document", s.Render());
            }
            finally
            {
                lock (AppFixture.Store.Sync) AppFixture.Store.Seed.Documents.Insert(intIndex, d);
            }
        }
    }
}
