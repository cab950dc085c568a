/*
 * Builds a PDF report with MigraDocCore and saves it to disk. CreateDocument must run first: it
 * sets the output path, defines the styles, and adds a cover section that ends with a "Table of
 * Contents" heading. It then opens a second section that receives all later content. Each Add
 * method appends to the document's last section. AddImage, AddSmallImage and AddParagraphTitle
 * also append a hyperlinked entry with a page reference to the section stored in _tocSection, so
 * entries appear in call order. CloseDocument renders the whole document and writes it to the
 * stored path.
 */
namespace P1WindowsFoundation.Utils {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MigraDocCore.Rendering;
    using MigraDocCore.DocumentObjectModel;
    using MigraDocCore.DocumentObjectModel.Shapes;
    using MigraDocCore.DocumentObjectModel.Tables;
    using MigraDocCore.DocumentObjectModel.Shapes.Charts;
    using DalveRix.Logging;
    using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
    using PdfSharpCore.Utils;
    using SixLabors.ImageSharp.PixelFormats;

    /// <summary>
    /// Holds one report at a time; calling CreateDocument again replaces both the document and the
    /// output path.
    /// </summary>
    public class PDFReportCreator {

        /// <summary>
        /// Null until CreateDocument runs, so every Add method and CloseDocument depend on that
        /// call having been made.
        /// </summary>
        Document _document;

        /// <summary>
        /// Set by CreateDocument and read by CloseDocument as the save path.
        /// </summary>
        string _filename;
        /// <summary>
        /// Index of the section that holds the TOC entries; DefineTableOfContents sets it to the
        /// cover section, which is index 0 after CreateDocument.
        /// </summary>
        int _tocSection = 0;

        //
        // Public Interface
        //

        public void CreateDocument(string folder, MissionDebriefTypes type, string planName, DateTime startTime, string imagePath = null) {
            // Gives day-month_hour-minute-second with no year, so the file name is folder +
            // "\Review Report <stamp>.pdf". Two reports started in the same second in the same
            // folder get the same path.
            var timestamp = DateTime.Now.ToString("dd-MM_HH-mm-ss");
            _filename = folder + "\\Review Report " + timestamp + ".pdf";

            // MigraDocCore reads image files through ImageSharp.
            ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();

            // Create a Document object.
            _document = new Document();
            _document.Info.Title = "Review Report";
            _document.Info.Author = "Example Imaging A/S";

            // Define styles and cover page
            DefineStyles();
            // The order matters: DefineCover adds the first section, and DefineTableOfContents
            // relies on it being LastSection when it writes the TOC heading and records
            // _tocSection.
            DefineCover(planName, startTime, imagePath);

            // Add table of contents
            DefineTableOfContents();
        }


        /// <summary>
        /// A rendering exception is logged and passed on to the caller, and nothing is saved.
        /// Returns the path that CreateDocument built.
        /// </summary>
        public string CloseDocument() {
            // Create a renderer.
            PdfDocumentRenderer renderer = new();
            // Documents to renderer.
            renderer.Document = _document;
            // Rendering lays out every page, which also resolves the page-reference fields in the
            // TOC entries.
            try {
                renderer.RenderDocument();
            }
            catch (Exception e) {
                Logger.LogError(e.Message);
                throw;
            }

            // Save the PDF document.
            renderer.PdfDocument.Save(_filename);

            return _filename;
        }

        public void AddImage(string path, string title, List<string> legend = null) {
            // Heading1 forces a page break before the heading. The bookmark name is the title
            // string, and the TOC hyperlink and page-reference field below find their target
            // through that same string.
            _document.LastSection.AddParagraph(title, "Heading1").AddBookmark(title);

            // The entry goes into the TOC section, not LastSection. Its text is "title\t" followed
            // by the page number, and the tab reaches the TOC style's dotted right tab stop at
            // 16cm.
            var tocParagraph = _document.Sections[_tocSection].AddParagraph();
            tocParagraph.Style = "TOC";
            Hyperlink link = tocParagraph.AddHyperlink(title);
            link.AddText(title + "\t");
            link.AddPageRefField(title);

            // The width is fixed at 18cm and the aspect ratio is locked, so the height follows
            // from the image's proportions.
            var image = _document.LastSection.AddImage(ImageSource.FromFile(path));
            image.LockAspectRatio = true;
            image.Width = "18cm";


            // All legend entries share one paragraph, each prefixed " - " and ended by a line
            // break. An empty list still adds an empty paragraph.
            if (legend != null) {
                var para = _document.LastSection.AddParagraph();
                foreach (var l in legend) {
                    para.AddText(" - " + l);
                    para.AddLineBreak();
                }
            }
        }


        /// <summary>
        /// Works like AddImage but uses Heading2, which has no page break, and a 10cm width; it
        /// still adds a TOC entry.
        /// </summary>
        public void AddSmallImage(string path, string title, List<string> legend = null) {
            _document.LastSection.AddParagraph(title, "Heading2").AddBookmark(title);

            var tocParagraph = _document.Sections[_tocSection].AddParagraph();
            tocParagraph.Style = "TOC";
            Hyperlink link = tocParagraph.AddHyperlink(title);
            link.AddText(title + "\t");
            link.AddPageRefField(title);


            var image = _document.LastSection.AddImage(ImageSource.FromFile(path));
            image.LockAspectRatio = true;
            image.Width = "10cm";

            if (legend != null) {
                var para = _document.LastSection.AddParagraph();
                foreach (var l in legend) {
                    para.AddText(" - " + l);
                    para.AddLineBreak();
                }
            }
        }

        /// <summary>
        /// Adds a bookmarked chapter heading without a TOC entry, unlike AddParagraphTitle.
        /// </summary>
        public void AddParagraph(string title) {
            _document.LastSection.AddParagraph(title, "Heading1").AddBookmark(title);
        }

        public void AddParagraphTitle(string title, bool isFirst = false) {
            // Heading1NoBreak differs from Heading1 only by dropping the page break before the
            // paragraph.
            var style = isFirst ? "Heading1NoBreak" : "Heading1";
            _document.LastSection.AddParagraph(title, style).AddBookmark(title);

            var tocParagraph = _document.Sections[_tocSection].AddParagraph();
            tocParagraph.Style = "TOC";
            Hyperlink link = tocParagraph.AddHyperlink(title);
            link.AddText(title + "\t");
            link.AddPageRefField(title);
        }



        /// <summary>
        /// Builds a 16cm by 3cm line chart. It draws an optional capture-marker series, a constant
        /// reference line, the data line itself, and an optional constant line at min. dataLine
        /// sets the number of x positions, and the Y axis is fixed to [min, max] with majorTick
        /// spacing.
        /// </summary>
        public void AddChart(string title, double[] dataLine, int[] dataPoints, int[] pointsNums, double reference, double min, double max, double majorTick, string units) {
            _document.LastSection.AddParagraph(title, "Heading2");

            // Create the chart
            var chart = new Chart();
            chart.Left = 0;
            chart.Width = Unit.FromCentimeter(16);
            chart.Height = Unit.FromCentimeter(3);
            Series series;

            // The single x series supplies the labels shared by all series, one label per dataLine
            // index.
            var xSeries = chart.XValues.AddXSeries();
            chart.XAxis.MajorTickMark = TickMarkType.Outside;

            //
            //              Points line
            //

            if (dataPoints != null) {


                // Setup right Y line
                series = chart.SeriesCollection.AddSeries();
                series.ChartType = ChartType.Line;
                // The connecting line is white and 0.1mm wide, so mainly the magenta circle
                // markers show. They sit at the reference value on capture indices.
                series.LineFormat.Color = new Color(255, 255, 255);
                series.MarkerStyle = MarkerStyle.Circle;
                series.MarkerForegroundColor = new Color(255, 0, 255);
                series.MarkerBackgroundColor = new Color(255, 0, 255);
                series.MarkerSize = 5;
                series.LineFormat.Width = Unit.FromMillimeter(0.1);

                // Places non-capture points below the axis minimum. For example, min -5 gives -500
                // and min 2 gives -200; min 0 gives 0, which sits on the axis floor.
                var markerLine = min < 0.00 ? min * 100.0 : min * -100.0;

                // FHI flight, set correct labels for points flag
                int nums = 0; const int numCount = 15;
                // pointsNums must be non-null whenever dataPoints is. Its entries are used in
                // order as labels for the matching capture indices.
                int size = pointsNums.Count();
                // Thins the labels to about 15. For example, 40 numbers give step = ceil(40/15) =
                // 3, so numbers 0, 3, …, 39 are shown, which is 14 labels.
                int step = (int)Math.Ceiling(pointsNums.Length / (double)numCount);
                // A step of 0 only arises when pointsNums is empty, and it would make the modulo
                // below divide by zero.
                step = step == 0 ? 1 : step;
                for (int i = 0; i < dataLine.Length; ++i) {
                    // Contains scans dataPoints on every index, so the cost grows with dataLine
                    // length times dataPoints length.
                    if (dataPoints.Contains(i)) {
                        series.Add(reference);
                        // Once pointsNums is used up, later capture indices add a point but no x
                        // label.
                        if (nums < size) {
                            if (nums % step == 0) {
                                xSeries.Add(pointsNums[nums++].ToString() ?? "");
                            }
                            else {
                                nums++;
                                xSeries.Add("");
                            }
                        }
                    }
                    else {
                        // A non-capture index gets the off-scale value and a blank label, which
                        // keeps the x series in step with the points.
                        series.Add(markerLine);
                        xSeries.Add("");
                    }
                }

                // Add Axis
                chart.XAxis.Title.Caption = "Captures Timeline";
                chart.XAxis.Title.Alignment = HorizontalAlignment.Right;
            }
            else {
                //NADIR Flight - No Points Display
                // Add Axis
                var emptyXSeries = InitEmptyStringArray(dataLine.Length);
                // With no capture points, each data index gets an empty label, so the x axis
                // carries no text.
                xSeries.Add(emptyXSeries);
            }

            //
            //              Reference line
            //


            // Setup first Y line
            series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Line;

            // The reference line is an array of dataLine.Length copies of reference, so it spans
            // the same x range as the data.
            var refArray = new double[dataLine.Length];
            InitArrayWithValue(refArray, reference);
            series.Add(refArray);

            series.MarkerStyle = MarkerStyle.None;
            series.LineFormat.Width = 1;
            series.LineFormat.Color = new Color(255, 0, 255);

            //
            //              Angles line
            //

            // Setup second Y line
            series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Line;
            series.Add(dataLine);
            series.LineFormat.Color = new Color(0, 0, 255);
            series.MarkerStyle = MarkerStyle.None;
            series.LineFormat.Width = 1;


            //
            //              Object Line
            //

            if (dataPoints != null) {
                // The grey line at min is drawn only when capture points are given.
                series = chart.SeriesCollection.AddSeries();
                series.ChartType = ChartType.Line;
                var minArray = new double[dataLine.Length];
                InitArrayWithValue(minArray, min);
                series.Add(minArray);
                series.MarkerStyle = MarkerStyle.None;
                series.LineFormat.Width = 1;
                series.LineFormat.Color = Colors.DarkGray;
            }

            // Style Axis
            chart.YAxis.MajorTickMark = TickMarkType.Cross;
            chart.YAxis.HasMajorGridlines = false;
            // The scale is fixed rather than fitted to the data, and majorTick sets the spacing of
            // the cross tick marks.
            chart.YAxis.MaximumScale = max;
            chart.YAxis.MinimumScale = min;
            chart.YAxis.MajorTick = majorTick;
            chart.YAxis.TickLabels.Font.Size = 8;
            // The Unit value is used as a rotation of 90 degrees for the vertical unit caption.
            chart.YAxis.Title.Orientation = new Unit(90);
            chart.YAxis.Title.VerticalAlignment = VerticalAlignment.Center;
            chart.YAxis.Title.Caption = units;

            // Style Chart
            chart.PlotArea.LineFormat.Color = Colors.DarkGray;
            chart.PlotArea.LineFormat.Width = 1;

            // The chart follows its Heading2 title in the last section; it gets no bookmark or TOC
            // entry.
            _document.LastSection.Add(chart);
        }

        //Used for Flight Images Review
        public void AddChart(string title, double[] dataLine, string[] xSeriesNames, double reference, double min, double max, double majorTick, string units) {

            // The lengths are checked before anything is added, so a mismatch leaves the document
            // unchanged.
            if (xSeriesNames.Length != dataLine.Length) {
                throw new Exception("data line and x-series titles mismatch");
            }
            _document.LastSection.AddParagraph(title, "Heading2");

            // Create the chart
            var chart = new Chart();
            chart.Left = 0;
            chart.Width = Unit.FromCentimeter(16);
            chart.Height = Unit.FromCentimeter(3);

            chart.XAxis.MajorTickMark = TickMarkType.Outside;

            chart.XAxis.Title.Alignment = HorizontalAlignment.Right;
            chart.XAxis.Title.Caption = "Captures";
            var xSeries = chart.XValues.AddXSeries();
            // Each data point gets its own caller-supplied label.
            xSeries.Add(xSeriesNames);

            //
            //              Reference line
            //


            // Setup first Y line
            Series series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Line;

            var refArray = new double[dataLine.Length];
            InitArrayWithValue(refArray, reference);
            series.Add(refArray);

            series.MarkerStyle = MarkerStyle.None;
            series.LineFormat.Width = 1;
            series.LineFormat.Color = new Color(255, 0, 255);

            //
            //              Angles line
            //

            // Setup second Y line
            series = chart.SeriesCollection.AddSeries();
            series.ChartType = ChartType.Line;
            series.Add(dataLine);
            series.LineFormat.Color = new Color(0, 0, 255);
            // Unlike the other overload, this data line shows small circle markers at each point.
            series.MarkerStyle = MarkerStyle.Circle;
            series.MarkerSize = 2;
            series.LineFormat.Width = 1;

            // Style Axis
            chart.YAxis.MajorTickMark = TickMarkType.Cross;
            chart.YAxis.HasMajorGridlines = false;
            chart.YAxis.MaximumScale = max;
            chart.YAxis.MinimumScale = min;
            chart.YAxis.MajorTick = majorTick;
            chart.YAxis.TickLabels.Font.Size = 8;
            chart.YAxis.Title.Orientation = new Unit(90);
            chart.YAxis.Title.VerticalAlignment = VerticalAlignment.Center;
            chart.YAxis.Title.Caption = units;

            // Style Chart
            chart.PlotArea.LineFormat.Color = Colors.DarkGray;
            chart.PlotArea.LineFormat.Width = 1;

            _document.LastSection.Add(chart);
        }


        public void AddTextLine(string text) {
            // Uses Heading2 formatting for a plain line, with no bookmark or TOC entry.
            _document.LastSection.AddParagraph(text, style: "Heading2");
        }

        public void AddStyledText(string text, string style) {
            Paragraph paragraph = _document.LastSection.AddParagraph();
            // The style must name one defined in DefineStyles or a predefined one, such as "Big",
            // "List" or "BigBlue". The trailing line break ends the paragraph with an empty line.
            paragraph.AddFormattedText(text, style);
            paragraph.AddLineBreak();
        }

        public void Add2ColTable(string tableTitle, string[] titles, string[] data) {
            // On a length mismatch nothing is added and nothing is logged.
            if (titles.Length != data.Length) {
                return;
            }
            _document.LastSection.AddParagraph(tableTitle, "Heading2");

            var table = new Table();
            table.Borders.Width = 0.5;

            // The 10cm column holds the titles and the 3cm column holds the matching values, row
            // by row.
            table.AddColumn(Unit.FromCentimeter(10));
            table.AddColumn(Unit.FromCentimeter(3));

            int rowCount = titles.Length;
            for (int i = 0; i < rowCount; ++i) {
                var row = table.AddRow();
                row.BottomPadding = 2;
                row.TopPadding = 2;

                row.Cells[0].AddParagraph(titles[i]);
                row.Cells[1].AddParagraph(data[i]);
            }
            if (rowCount > 0) {
                // Draws one box around all rows and both columns. It is skipped for zero rows, but
                // the empty table is still added after its heading.
                table.SetEdge(0, 0, 2, rowCount, Edge.Box, BorderStyle.Single, 0.5, Colors.Black);
            }
            _document.LastSection.Add(table);
        }

        /// <summary>
        /// data is column-major: data[i] holds the values for column i+1 and has one entry per row
        /// title, while column 0 holds rowTitles.
        /// </summary>
        public void AddTable(string tableTitle, string[] rowTitles, string[] colTitles, List<string[]> data, List<double> colWidths= null) {
            var colCount = colTitles.Length;
            var rowCount = rowTitles.Length;
            var checkDataColNum = data.Count();
            // An empty data list makes First() throw before any of the checks below run.
            var checkDataRowNum = data.First().Length;

            foreach (var list in data) {
                // Every data column must have the same length.
                if (list.Length != checkDataRowNum) {
                    Logger.LogError("PDFReportCreator: mismatch in data count for pdf table");
                    return;
                }
            }

            // colWidths must include the row-title column, so it needs one width per entry of
            // colTitles.
            if(colWidths != null && colWidths.Count != colCount) {
                Logger.LogError("PDFReportCreator: mismatch in columns number vs colums widths");
                return;
            }

            // For example, four column titles require three data columns, each of rowTitles.Length
            // values. Each failed check logs an error and returns before the heading is added.
            if (colCount - 1 != checkDataColNum || rowCount != checkDataRowNum) {
                Logger.LogError("PDFReportCreator: mismatch in columns number or rows number vs data");
                return;
            }


            _document.LastSection.AddParagraph(tableTitle, "Heading2");
            var table = new Table();
            table.Borders.Width = 0.5;

            if (colWidths != null) {
                foreach (var width in colWidths) {
                    table.AddColumn(Unit.FromCentimeter(width));
                }
            }
            else {
                for (int i = 0; i < colCount; ++i) {
                    table.AddColumn(Unit.FromCentimeter(3));
                }
            }
            // Add column titles
            var colRow = table.AddRow();
            colRow.BottomPadding = 2;
            colRow.TopPadding = 2;
            for (int c = 0; c < colCount; ++c) {
                var cell = colRow.Cells[c];
                cell.AddParagraph(colTitles[c]);
                cell.Shading.Color = new Color(185, 185, 185);
            }
            for (int r = 0; r < rowCount; ++r) {
                var row = table.AddRow();
                row.BottomPadding = 2;
                row.TopPadding = 2;

                row.Cells[0].AddParagraph(rowTitles[r]);
                for (int i = 0; i < checkDataColNum; ++i) {
                    // Reads across the columns at row r, which transposes the column-major input
                    // into table rows.
                    row.Cells[i+1].AddParagraph(data[i][r]);
                }
            }
            // Boxes only the header row across all columns.
            table.SetEdge(0, 0, colCount, 1, Edge.Box, BorderStyle.Single, 0.5, Colors.Black);

            _document.LastSection.Add(table);
        }


        //
        // Private Methods
        //

        #region Define Styles
        //DEFINE STYLES
        void DefineStyles() {
            // Get the predefined style Normal.
            var style = _document.Styles["Normal"];
            // Because all styles are derived from Normal, the next line changes the 
            // font of the whole document. Or, more exactly, it changes the font of
            // all styles and paragraphs that do not redefine the font.
            style.Font.Name = "Times New Roman";

            // Cover is used for the text on the cover page
            style = _document.Styles.AddStyle("Cover", "Normal");
            style.Font.Name = "Times New Roman";
            style.Font.Size = 32;
            style.Font.Bold = true;
            style.Font.Color = Colors.Black;
            style.ParagraphFormat.LineSpacing = 3;
            style.ParagraphFormat.PageBreakBefore = true;
            style.ParagraphFormat.SpaceAfter = 6;

            // Heading1 is used for chapter omrade
            style = _document.Styles["Heading1"];
            style.Font.Name = "Tahoma";
            style.Font.Size = 22;
            style.Font.Bold = true;
            style.Font.Color = Colors.DarkBlue;
            // Every Heading1 starts a new page. Chapters, images and the TOC heading use it, and
            // Heading1NoBreak exists to skip that break.
            style.ParagraphFormat.PageBreakBefore = true;
            style.ParagraphFormat.SpaceAfter = 6;

            // Heading1NoBreak is alike Headeing1 but with PageBreakBefore = false for the first item
            style = _document.Styles.AddStyle("Heading1NoBreak", "Heading1");
            // Inherits everything from Heading1 except the page break.
            style.ParagraphFormat.PageBreakBefore = false;


            // Heading2 is used for omrade omrade.
            style = _document.Styles["Heading2"];
            style.Font.Size = 12;
            style.Font.Bold = true;
            style.ParagraphFormat.PageBreakBefore = false;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 6;

            // Heading3 is used for omrade omrade.
            style = _document.Styles["Heading3"];
            style.Font.Size = 10;
            style.Font.Bold = true;
            style.Font.Italic = true;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 3;


            // "Big" is used for any bigger text
            style = _document.Styles.AddStyle("Big", "Heading3");
            // Derived from Heading3 but resets bold and italic, so only the spacing is effectively
            // inherited.
            style.Font.Size = 18;
            style.Font.Bold = false;
            style.Font.Italic = false;
            style.Font.Color = Colors.Black;
            style.ParagraphFormat.SpaceBefore = 6;
            style.ParagraphFormat.SpaceAfter = 3;

            // "List" is used for any bigger text in LIST
            var derivedStyle = _document.Styles.AddStyle("List", "Big");
            derivedStyle.Font.Size = 15;

            // "BigBlue" is used for any bigger text in blue
            derivedStyle = _document.Styles.AddStyle("BigBlue", "Big");
            derivedStyle.Font.Color = Colors.DarkBlue;

            // Define Tab position
            var tmpStyle = _document.Styles["Header"];
            // The Footer tab stop centers the page number that DefineTableOfContents puts in the
            // content section's footer after a tab.
            tmpStyle.ParagraphFormat.AddTabStop("16cm", TabAlignment.Right);
            tmpStyle = _document.Styles["Footer"];
            tmpStyle.ParagraphFormat.AddTabStop("8cm", TabAlignment.Center);

            // Create a new style called TextBox based on style Normal
            style = _document.Styles.AddStyle("TextBox", "Normal");
            style.ParagraphFormat.Alignment = ParagraphAlignment.Justify;
            style.ParagraphFormat.Borders.Width = 2.5;
            style.ParagraphFormat.Borders.Distance = "3pt";
            style.ParagraphFormat.Shading.Color = Colors.SkyBlue;

            // Create a new style called TOC based on style Normal
            style = _document.Styles.AddStyle("TOC", "Normal");
            // A TOC entry's text ends with a tab, so its page number is right-aligned at 16cm with
            // a dot leader.
            style.ParagraphFormat.AddTabStop("16cm", TabAlignment.Right, TabLeader.Dots);
            style.ParagraphFormat.Font.Color = Colors.Blue;
            style.Font.Size = 16;
        }
        #endregion

        #region Define Cover

        /// <summary>
        /// Builds the first section. The image, the title lines, the plan name and the start time
        /// all go into its first paragraph, followed by two separate paragraphs.
        /// </summary>
        void DefineCover(string planName, DateTime startTime, string imagePath) {
            Section section = _document.AddSection();
            Paragraph paragraph = section.AddParagraph();
            paragraph.Format.Alignment = ParagraphAlignment.Center;

            // With an image, the top space shrinks to 0cm so the image and title fit; without one,
            // 5cm of space pushes the title down.
            if (imagePath != null && imagePath != "") {
                paragraph.Format.SpaceBefore = "0cm";
                paragraph.Format.SpaceAfter = "8cm";

                try {
                    // At this point LastParagraph is the centered paragraph created above, so the
                    // image sits inline ahead of the title text.
                    var image = section.LastParagraph.AddImage(ImageSource.FromFile(imagePath));
                    image.LockAspectRatio = true;
                    image.Left = ShapePosition.Center;
                    image.Top = ShapePosition.Center;
                    image.Width = "9cm";
                    section.LastParagraph.AddLineBreak();
                    // A single space in the Cover style gives a blank line at cover font size.
                    section.LastParagraph.AddFormattedText(" ", "Cover");
                    section.LastParagraph.AddLineBreak();
                }
                catch (Exception) {
                }
            }
            else {
                paragraph.Format.SpaceBefore = "5cm";
                paragraph.Format.SpaceAfter = "8cm";
            }

            section.LastParagraph.AddFormattedText("Mission Report", "Cover");
            section.LastParagraph.AddLineBreak();
            section.LastParagraph.AddFormattedText(" ", "Cover");
            section.LastParagraph.AddLineBreak();
            section.LastParagraph.AddFormattedText(planName, "Cover");
            section.LastParagraph.AddLineBreak();
            section.LastParagraph.AddFormattedText(" ", "Cover");
            section.LastParagraph.AddLineBreak();
            // In a custom .NET format, "/" and ":" are replaced by the current culture's date and
            // time separators; "yyy" prints at least three year digits.
            section.LastParagraph.AddFormattedText(startTime.ToString("dd/MM/yyy HH:mm"), "Cover");

            paragraph = section.AddParagraph("Automatically Generated By iX Process");
            paragraph.Format.Font.Size = 16;
            paragraph.Format.Font.Color = Colors.DarkRed;
            paragraph.Format.SpaceBefore = "5cm";
            paragraph.Format.SpaceAfter = "3cm";

            paragraph = section.AddParagraph("Rendering date: ");
            // The date field is filled in at render time, separately from startTime.
            paragraph.AddDateField();
        }


        #endregion

        #region Define Table Of Contents
        void DefineTableOfContents() {
            // This heading goes into the cover section, and Heading1's page break puts the TOC on
            // its own page after the cover.
            var paragraph = _document.LastSection.AddParagraph("Table of Contents", "Heading1");

            // Points at the cover section, so the TOC entries written later follow this heading.
            _tocSection = _document.Sections.Count - 1;

            // The new section becomes LastSection, so all content added through the public methods
            // lands after the TOC. Only this section gets the page-number footer.
            var tocSegment = _document.AddSection();
            paragraph = new Paragraph();

            // The tab moves the page number to the Footer style's centered stop at 8cm.
            paragraph.AddTab();
            paragraph.AddPageField();

            // Add paragraph to footer for TOC sections.
            tocSegment.Footers.Primary.Add(paragraph);
            // The even-page footer gets a separate copy rather than the paragraph already added to
            // the primary footer.
            tocSegment.Footers.EvenPage.Add(paragraph.Clone());
        }

        #endregion

        #region Utility
        void InitArrayWithValue(double[] array, double value) {
            for (int i = 0; i < array.Length; ++i) {
                array[i] = value;
            }
        }

        string[] InitEmptyStringArray(int length) {
            var empty = new string[length];
            for (int i = 0; i < empty.Length; ++i) {
                empty[i] = "";
            }
            return empty;
        }
        #endregion


    }
}
