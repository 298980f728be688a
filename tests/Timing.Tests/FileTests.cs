using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Timing;
using TimingShared;
using Xunit;
using static Station;

/// <summary>
/// Timing's results and files: printouts, text exports, labels, imports and season standings,
/// through the program's own code on an event the test opens behind the licence check.
/// </summary>
public class FileTests
{
    /// <summary>
    /// A fresh database with one new event, "North" and "South" when two courses are asked for,
    /// loaded as the station loads it.
    /// </summary>
    static Event Open(string db, int courses = 1)
    {
        return Add(Station.Open(db, out _), db, courses);
    }

    static Event Add(Event ev, string name, int courses, int season = 0, int slot = 0)
    {
        Options options = new Options();
        options.mName = name;
        options.mSeasonID = season;
        options.mSeasonEvent = slot;
        options.mRuns1 = options.mRuns2 = 3;
        options.mCourseCount = courses;
        options.mCourse1Name = "North";
        options.mCourse2Name = "South";
        return Station.Add(ev, options);
    }

    /// <summary>
    /// A driver's runs on a course, made as the station makes them; a time below 0 is a DNF, and
    /// the first run takes the cones.
    /// </summary>
    static Driver Entry(Event ev, string className, string number, string first, bool novice, int course, int cones, params double[] times)
    {
        CarClass carClass = ev.FindCarClass(className, true, ev.GetRunGroup());
        Driver driver = carClass.FindDriver(number) ?? new Driver(ev, carClass, number, ev.GetRunGroup());
        driver.SetDriverInfo(new DriverInfo { mFirstName = first, mLastName = "Driver", mNovice = novice, mMember = number + "M" });
        foreach (double time in times)
        {
            Run run = new Run(ev, driver, ev.GetRunGroup(), course);
            run.SetTime(Math.Abs(time));
            run.SetDNF(time < 0);
            run.SetCones(cones);
            run.SetSplit1(Math.Abs(time) / 3);
            cones = 0;
            driver.AddRun(run, true, false);
            ev.GetRunGroup().AddRun(driver);
        }
        return driver;
    }

    /// <summary>
    /// Two courses, North (current) and South, of three runs: STR (0.825) with Ann 7 (a cone on
    /// her first run) and the novice Bob 8, and SS (0.850) with Cy 9.
    /// </summary>
    static Event Sample(string db)
    {
        Event ev = Open(db, 2);
        int north = ev.mOptions.mCourse1ID, south = ev.mOptions.mCourse2ID;
        new CarClass(ev, "STR", 0.825, "Street Touring", ev.GetRunGroup(), false);
        new CarClass(ev, "SS", 0.850, "Super Street", ev.GetRunGroup(), false);
        Entry(ev, "STR", "7", "Ann", false, north, 1, 50.0, 49.0);
        Entry(ev, "STR", "8", "Bob", true, north, 0, 51.0, -52.0);
        Entry(ev, "SS", "9", "Cy", false, north, 0, 48.0, 47.5);
        Entry(ev, "STR", "7", "Ann", false, south, 0, 60.0, 61.0);
        Entry(ev, "STR", "8", "Bob", true, south, 0, 55.0);
        Entry(ev, "SS", "9", "Cy", false, south, 0, 58.0);
        return Load(ev, ev.GetID());
    }

    /// <summary>
    /// The given columns of each result row (a line that starts with a position), joined by |.
    /// </summary>
    static string[] Rows(string text, params int[] columns)
    {
        return text.Split('\n').Where(l => l.Length > 0 && char.IsDigit(l[0]))
            .Select(l => string.Join("|", columns.Select(c => l.TrimEnd('\r').Split('\t')[c]))).ToArray();
    }

    static string Save(Action<StreamWriter> save)
    {
        using (StreamWriter stream = new StreamWriter(new MemoryStream()))
        {
            save(stream);
            stream.Flush();
            stream.BaseStream.Position = 0;
            return new StreamReader(stream.BaseStream).ReadToEnd();
        }
    }

    /// <summary>
    /// Stands in for the printer's pages: each page is drawn on a bitmap.
    /// </summary>
    class Pages : PrintController
    {
        public List<Bitmap> mPages = new List<Bitmap>();

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            // Mono leaves a landscape page's bounds upright; the printer turns the page.
            Bitmap page = e.PageSettings.Landscape ? new Bitmap(e.PageBounds.Height, e.PageBounds.Width)
                : new Bitmap(e.PageBounds.Width, e.PageBounds.Height);
            mPages.Add(page);
            Graphics graphics = Graphics.FromImage(page);
            graphics.Clear(Color.White);
            return graphics;
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {
            e.Graphics.Dispose();
        }
    }

    /// <summary>
    /// Runs a print job up to its preview, draws the previewed document's pages on bitmaps in
    /// place of the preview, and closes it. The second list is a second drawing, as printing
    /// from the preview makes.
    /// </summary>
    static List<Bitmap>[] Preview(Action print, Action<PrintDocument> during = null)
    {
        List<Bitmap>[] pages = null;
        EventHandler idle = null;
        idle = (s, e) =>
        {
            PrintPreviewDialog preview = Application.OpenForms.OfType<PrintPreviewDialog>().FirstOrDefault();
            if (preview != null)
            {
                Application.Idle -= idle;
                during?.Invoke(preview.Document);
                pages = new[] { Render(preview.Document), Render(preview.Document) };
                preview.Close();
            }
        };
        Application.Idle += idle;
        print();
        Application.Idle -= idle;
        Assert.NotNull(pages);
        return pages;
    }

    static List<Bitmap> Render(PrintDocument document)
    {
        Pages pages = new Pages();
        document.PrintController = pages;
        document.Print();
        return pages.mPages;
    }

    static int[] Pixels(Bitmap page)
    {
        BitmapData data = page.LockBits(new Rectangle(0, 0, page.Width, page.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        int[] pixels = new int[page.Width * page.Height];
        Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        page.UnlockBits(data);
        return pixels;
    }

    /// <summary>
    /// The numbers of the drivers a results printout draws, in the order it draws them.
    /// </summary>
    static string Printed(Event ev)
    {
        TimingShared.Print print = Field<TimingShared.Print>(ev, "mPrint");
        IEnumerable<Driver> drivers = print.mClasses != null ? print.mClasses.SelectMany(c => c.GetDrivers()) : print.mDrivers;
        return string.Join(",", drivers.Select(d => d.GetNumber()));
    }

    [Fact]
    public void ExportsListPositionsAndTimesInOrder()
    {
        Event ev = Sample("fil_exports");
        int north = ev.mOptions.mCourse1ID, south = ev.mOptions.mCourse2ID;

        // Course results of the course that is not the current one; the standings of the current
        // one stay.
        Action stays = () => Assert.All(ev.GetDrivers(), d => Assert.Same(d.GetBest(north), d.GetBest()));
        Assert.Equal(new[] { "1T|9|58.000|", "1T|8|55.000|", "2|7|60.000|4.125" }, Rows(Save(s => ev.Save(s, south)), 0, 1, 12, 13));
        Assert.Equal(new[] { "1|8|45.375|1000", "2|9|49.300|920", "3|7|49.500|917" }, Rows(Save(s => ev.SaveIndex(s, south, false)), 0, 3, 6, 9));
        stays();
        Assert.Equal(new[] { "1|8|55.000", "2|9|58.000", "3|7|60.000" }, Rows(Save(s => ev.SaveRaw(s, south)), 0, 3, 4));
        stays();
        string penalties = Save(s => ev.SavePenalties(s, north));
        Assert.Contains("fil_exports - North", penalties);
        Assert.Equal(new[] { "1|7|1", "2|9|0", "3|8|0" }, Rows(penalties, 0, 3, 4));

        // Combined results.
        string all = Save(s => ev.SaveAll(s));
        Assert.Contains("Name\tNorth\tSouth\t", all);
        Assert.Equal(new[] { "1T|9|105.500", "1T|8|106.000", "2|7|109.000" }, Rows(all, 0, 1, 7));
        Assert.Equal(new[] { "1|8|87.450|1000", "2|9|89.675|975", "3|7|89.925|972" }, Rows(Save(s => ev.SaveCombinedIndex(s, false)), 0, 3, 6, 9));
        Assert.Equal(new[] { "1|9|105.500", "2|8|106.000", "3|7|109.000" }, Rows(Save(s => ev.SaveCombinedRaw(s)), 0, 3, 4));

        // Drivers without a counting run on South, Gus (a DNF on North) and Oda (no South run),
        // stay in their combined classes.
        Entry(ev, "STR", "44", "Gus", false, north, 0, -54.0);
        Entry(ev, "SS", "18", "Oda", false, north, 0, 50.0);
        Assert.Equal(new[] { "9", "18", "8", "7", "44" }, Rows(Save(s => ev.SaveAll(s)), 1));
    }

    [Fact]
    public void AllRunsTotalsCountTheRunsMadeSinceAnExport()
    {
        Event ev = Open("fil_all_runs");
        Options options = new Options(ev.mOptions);
        options.mUseRuns = Options.kUseAllRuns;
        Assert.True(ev.UpdateEvent(ev.mOptions, options));
        ev = Load(ev, ev.GetID());
        new CarClass(ev, "STR", 0.825, "Street Touring", ev.GetRunGroup(), false);
        int north = ev.mOptions.mCourse1ID;

        // Two of three runs have no total yet; with the third the total is their sum.
        Entry(ev, "STR", "7", "Ann", false, north, 0, 50.0, 49.0);
        Assert.Equal(new[] { "1T|7|9999.000" }, Rows(Save(s => ev.Save(s, north)), 0, 1, 12));
        Entry(ev, "STR", "7", "Ann", false, north, 0, 51.0);
        Assert.Equal(new[] { "1T|7|150.000" }, Rows(Save(s => ev.Save(s, north)), 0, 1, 12));
    }

    [Theory]
    [InlineData("North", "By Class", "9,7,8")]
    [InlineData("Combined", "By Class", "9,8,7")]
    [InlineData("South", "Indexed", "8,9,7")]
    [InlineData("Combined", "Novice", "8")]
    [InlineData("South", "Raw", "8,9,7")]
    [InlineData("Combined", "Raw", "9,8,7")]
    public void ResultsPreviewsEachPrintout(string course, string result, string order)
    {
        Event ev = Sample(("fil_print_" + course + result.Replace(" ", "")).ToLower());
        int north = ev.mOptions.mCourse1ID;
        Results form = new Results(ev);
        ComboBox courses = Field<ComboBox>(form, "mCourse");
        ComboBox results = Field<ComboBox>(form, "mResult");
        courses.SelectedItem = course;
        results.SelectedItem = result;

        string printed = null;
        List<Bitmap>[] pages = Preview(() => Click(form, "mPrint_Click"), d => printed = Printed(ev));

        Assert.Equal(order, printed);
        Assert.Single(pages[0]);
        Assert.Contains(Pixels(pages[0][0]), p => p != Color.White.ToArgb());
        // Printing from the preview draws the same page again.
        Assert.Equal(Pixels(pages[0][0]), Pixels(pages[1].Single()));
        // The station stays on its course.
        Assert.Equal(north, ev.GetCurrentCourse());
        Assert.All(ev.GetDrivers(), d => Assert.Same(d.GetBest(north), d.GetBest()));
    }

    [Fact]
    public void ADnfBestPrintsAndSavesAsNoTime()
    {
        Event ev = Sample("fil_dnf_best");
        int north = ev.mOptions.mCourse1ID;
        Entry(ev, "STR", "44", "Gus", false, north, 0);
        Results form = new Results(ev);
        Field<ComboBox>(form, "mCourse").SelectedItem = "North";
        Func<int[][]> print = () => new[] { "Indexed", "Raw" }.Select(r =>
        {
            Field<ComboBox>(form, "mResult").SelectedItem = r;
            return Pixels(Preview(() => Click(form, "mPrint_Click"))[0].Single());
        }).ToArray();
        int[][] none = print();

        // Gus's only run, a DNF, is his best once loaded: it prints and saves as no run does.
        Entry(ev, "STR", "44", "Gus", false, north, 0, -54.0);
        Load(ev, ev.GetID());
        Assert.True(none.Zip(print(), Enumerable.SequenceEqual).All(same => same));
        Assert.Equal("4|44|No Time|No Time|0", Rows(Save(s => ev.SaveIndex(s, north, false)), 0, 3, 4, 6, 9).Last());
        Assert.Equal("4|44|No Time", Rows(Save(s => ev.SaveRaw(s, north)), 0, 3, 4).Last());
    }

    [Fact]
    public void ResultsPrintsToTheChosenPrinter()
    {
        Event ev = Sample("fil_printer");
        string printer = PrinterSettings.InstalledPrinters.Cast<string>().Last();
        Microsoft.Win32.Registry.SetValue(Database.kKey, "printer", printer);
        Results form = new Results(ev);
        ComboBox printers = Field<ComboBox>(form, "mPrinters");
        Assert.Equal(PrinterSettings.InstalledPrinters.Cast<string>(), printers.Items.Cast<string>());
        Assert.Equal(printer, printers.SelectedItem);
        Field<ComboBox>(form, "mCourse").SelectedItem = "North";
        Field<ComboBox>(form, "mResult").SelectedItem = "Raw";

        // The preview's Print button prints the document on its printer.
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PDF");
        DateTime start = DateTime.Now.AddSeconds(-1);
        Preview(() => Click(form, "mPrint_Click"), d =>
        {
            Assert.Equal(printer, d.PrinterSettings.PrinterName);
            d.PrintController = new StandardPrintController();
            d.Print();
        });
        string[] printed = { };
        Assert.True(Database.WaitFor(() => (printed = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.pdf")
            .Where(f => File.GetLastWriteTime(f) >= start && new FileInfo(f).Length > 0).ToArray() : printed).Length > 0));
        Array.ForEach(printed, File.Delete);
    }

    [Fact]
    public void LabelPrintsTheMemberNumberAsCode128OrQrCode()
    {
        Event ev = Open("fil_label");
        // The Code 128 symbols (values) of each member number: start, data, check, stop.
        var labels = new Dictionary<string, int[]>
        {
            { "AB12", new[] { 104, 33, 34, 99, 12, 35, 106 } },
            { "123456AB", new[] { 105, 12, 34, 56, 100, 33, 34, 92, 106 } },
            { "9XYZ", new[] { 104, 25, 56, 57, 58, 26, 106 } },
        };
        Driver driver = Entry(ev, "STR", "7", "Ann", false, ev.GetCurrentCourse(), 0);
        foreach (var label in labels)
        {
            driver.GetDriverInfo().mMember = label.Key;
            object code = null;
            List<Bitmap>[] pages = Preview(() => code = Activator.CreateInstance(typeof(Event).Assembly.GetType("Timing.BarCode"),
                "Caption", driver, PrinterSettings.InstalledPrinters[0], false));
            Assert.Equal(label.Value, Field<List<int>>(code, "mOutCodes"));

            // The bars drawn across the middle of the label, in modules of two pixels, are the
            // symbols' standard patterns.
            Bitmap page = pages[0].Single();
            int y = page.Height / 2;
            List<bool> black = Enumerable.Range(0, page.Width).Select(x => page.GetPixel(x, y).ToArgb() == Color.Black.ToArgb()).ToList();
            string widths = "";
            for (int x = black.IndexOf(true); x <= black.LastIndexOf(true); )
            {
                int n = 0;
                for (bool bar = black[x]; x < black.Count && black[x] == bar; x++)
                {
                    n++;
                }
                widths += n / 2;
            }
            Assert.Equal(string.Concat(label.Value.Select(v => Code128[v])) + "2", widths);
        }

        // With 2D ticked, the label holds the member number as a QR code.
        Bitmap qr = Preview(() => Activator.CreateInstance(typeof(Event).Assembly.GetType("Timing.BarCode"),
            "Caption", driver, PrinterSettings.InstalledPrinters[0], true))[0].Single();
        ZXing.Result qrCode = new ZXing.BarcodeReader().Decode(qr);
        Assert.Equal("QR_CODE 9XYZ", qrCode?.BarcodeFormat + " " + qrCode?.Text);
    }

    /// <summary>
    /// Bar and space widths of the Code 128 symbols the labels above use.
    /// </summary>
    static readonly Dictionary<int, string> Code128 = new Dictionary<int, string>
    {
        { 12, "112232" }, { 25, "321122" }, { 26, "321221" }, { 33, "111323" }, { 34, "131123" }, { 35, "131321" }, { 56, "331121" },
        { 57, "312113" }, { 58, "312311" }, { 92, "111143" }, { 99, "113141" }, { 100, "114131" }, { 104, "211214" },
        { 105, "211232" }, { 106, "233111" },
    };

    [Fact]
    public void MsrImportGivesTheEntryListsDriversAndClasses()
    {
        Event ev = Add(Station.Open("fil_msr", out EventWindow window), "fil_msr", 1);
        // Quotes group a field across commas and lines; a number taken by another driver moves
        // up by 100; the same driver again is the same entry; an empty last field is a field.
        string csv =
            "\"No.\",\"Class\",\"First Name\",\"Last Name\",\"Member #\",\"Novice\",\"Vehicle Year/Make/Model\",\"City/State\"\n" +
            "\"7\",\"str\",\"Ann\",\"Driver\",\"ab123\",\"1\",\"2019 Mazda Miata\",\"Lake Oswego OR\"\n" +
            "\"7\",\"STR\",\"Bob\",\"Other\",\"cd456\",\"0\",\"2020 Honda Civic\",\"Salem OR\"\n" +
            "9,SS,Cy,Driver,,0,\"2018 Ford,\nMustang\",\"\"\n" +
            "\"7\",\"STR\",\"Ann\",\"Driver\",\"ab123\",\"1\",\"2019 Mazda Miata\",\"Lake Oswego OR\"\n";

        // File->Import->MSR Event, past its file dialog.
        using (StreamReader reader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(csv))))
        {
            ev.SetNotify(false);
            object columns = Call(window, "GetColumns", reader, ev.GetRunGroup());
            while (reader.Peek() != -1)
            {
                Call(window, "ProcessLine", Call(window, "SplitLine", reader, columns), columns, ev.GetRunGroup());
            }
            ev.SetNotify(true);
        }

        Load(ev, ev.GetID());
        Assert.Equal(new[] { "107 STR Bob Other CD456 False 2020 Honda Civic Salem OR", "7 STR Ann Driver AB123 True 2019 Mazda Miata Lake Oswego OR",
            "9 SS Cy Driver  False 2018 Ford, Mustang  " },
            ev.GetDrivers().Select(d => string.Join(" ", d.GetNumber(), d.GetClass().GetName(), d.GetDriverInfo().mFirstName, d.GetDriverInfo().mLastName,
                d.GetDriverInfo().mMember, d.GetDriverInfo().mNovice, d.GetDriverInfo().mCar, d.GetDriverInfo().mCity, d.GetDriverInfo().mState)).OrderBy(t => t));
    }

    [Fact]
    public void ProntoRunsGiveTimesAndCones()
    {
        Event ev = Add(Station.Open("fil_pronto", out EventWindow window), "fil_pronto", 1);
        Driver driver = Entry(ev, "STR", "7", "Ann", false, ev.GetCurrentCourse(), 0);
        // A time, a total with its cones in parentheses, and a DNF.
        foreach (string part in new[] { "45.123", "47.2(2)", "DNF", "" })
        {
            Call(window, "ProntoRun", driver, ev.GetRunGroup(), part);
        }
        Assert.Equal("STR", Call(window, "ConvertClassName", "Street Touring Roadster"));

        Load(ev, ev.GetID());
        Assert.Equal(new[] { "45.123/0/False", "43.200/2/False", "0.000/0/True" },
            ev.GetDrivers().Single().GetRuns(ev.GetCurrentCourse()).Select(r => r.GetRawTime(false).ToString("F3") + "/" + r.GetCones() + "/" + r.GetDNF()));
    }

    [Fact]
    public void JsonExportImportsAsTheSameEvent()
    {
        Event ev = Sample("fil_json");
        Options options = new Options(ev.mOptions);
        options.mSplit1 = options.mSplit2 = true;
        options.mSplit1Name = "Sector";
        options.mSplit2Name = "Slalom";
        Assert.True(ev.UpdateEvent(ev.mOptions, options));
        new CarClass(ev, "NS", 0.8, "Novice Street", ev.GetRunGroup(), true);
        Driver dee = Entry(ev, "NS", "5", "Dee", false, options.mCourse2ID, 0, 62.0);
        Driver fay = Entry(ev, "NS", "6", "Fay", false, options.mCourse2ID, 0, 63.0);
        Entry(ev, "STR", "107", "Eve", false, options.mCourse1ID, 0, 53.0);
        // Ann's third run on North, every run it counts.
        Entry(ev, "STR", "7", "Ann", false, options.mCourse1ID, 0, 51.0);
        // A pair picked in Edit Driver, stored on both sides.
        dee.SetCoDriver(fay);
        fay.SetCoDriver(dee);
        // Edit Driver adds a driver in a class picked from its list, a class without a run group.
        Microsoft.Win32.Registry.SetValue(Database.kKey + "\\Classes", "indexSM", "1.0");
        EditDriver edit = new EditDriver(ev);
        Field<TextBox>(edit, "mNumber").Text = "12";
        Field<ComboBox>(edit, "mClass").SelectedItem = "SM";
        Click(edit, "mOK_Click");
        ev = Load(ev, ev.GetID());

        // File->Export->Event and File->Import->Event into a new event, past their file dialogs.
        // Both pairs are written from both sides.
        string json = Newtonsoft.Json.JsonConvert.SerializeObject(Call(ev, "BuildJSONEvent"));
        Assert.Equal(new[] { "107", "5", "6", "7" }, Newtonsoft.Json.Linq.JObject.Parse(json).SelectTokens("$..codriver").Select(t => (string)t).Where(c => c != "").OrderBy(c => c));
        ev = Add(ev, "fil_json_new", 2);
        ev.SetNotify(false);
        Call(ev, "ImportJSONEvent", Newtonsoft.Json.JsonConvert.DeserializeObject<JSONEvent>(json));
        ev.SetNotify(true);
        // Ann's runs on South, imported after her three on North, give South its best.
        Assert.Equal(60.0, ev.FindCarClass("STR", false, null).FindDriver("7").GetBest(ev.mOptions.mCourse2ID)?.GetRawTime(false));

        ev = Load(ev, ev.GetID());
        Assert.True(ev.FindCarClass("NS", false, null).IsNovice());
        Assert.Equal("107", ev.FindCarClass("STR", false, null).FindDriver("7").GetCodriver().GetNumber());
        Newtonsoft.Json.Linq.JObject before = Newtonsoft.Json.Linq.JObject.Parse(json);
        Newtonsoft.Json.Linq.JObject after = Newtonsoft.Json.Linq.JObject.FromObject(Call(ev, "BuildJSONEvent"));
        before.Remove("created");
        after.Remove("created");
        Assert.Equal(before.ToString(), after.ToString());
    }

    [Fact]
    public void SeasonOfTwoEventsGivesPoints()
    {
        Event ev = Station.Open("fil_season", out _);
        Season season = new Season(ev, ev.GetNextID("season"));
        season.Setup("Summer", false, 2, 2, false);
        foreach (int points in new[] { 10, 8, 6 })
        {
            season.Count(points);
        }
        Assert.True(ev.AddSeason(season));
        // Two rounds with the same entries, and HSX in round 1 only: SeasonPoints opens each
        // round through the window, which behind the licence check keeps the one loaded unless
        // it is event 0, as round 2 is here.
        for (int round = 1; round <= 2; round++)
        {
            if (round == 2) Database.Execute(Database.Server("fil_season"), "update sequence set value=0 where name='event'");
            ev = Add(ev, "Round " + round, 1, season.GetID(), round);
            Entry(ev, "STR", "7", "Ann", true, ev.GetCurrentCourse(), 0, 50.0);
            Entry(ev, "STR", "8", "Bob", false, ev.GetCurrentCourse(), 0, 51.0);
            Entry(ev, "SS", "9", "Cy", false, ev.GetCurrentCourse(), 0, 48.0);
            if (round == 1) Entry(ev, "HSX", "3", "Hal", false, ev.GetCurrentCourse(), 0, 55.0);
        }
        ev = Load(ev, 1);

        MemoryStream[] files = { new MemoryStream(), new MemoryStream(), new MemoryStream() };
        ev.SeasonPoints(new StreamWriter(files[0]), new StreamWriter(files[1]), new StreamWriter(files[2]), new Season(ev, season.GetID()));
        string[] text = files.Select(f => System.Text.Encoding.UTF8.GetString(f.ToArray())).ToArray();

        Assert.Equal(new[] { "1|Hal Driver||HSX|1|10||10|10|", "1T|Cy Driver||SS|2|10|10|20|10|yes", "1T|Ann Driver|N|STR|2|10|10|20|10|yes",
            "2T|Bob Driver||STR|2|8|8|16|8|yes" },
            Rows(text[0], 0, 1, 2, 3, 4, 5, 6, 7, 8, 9));
        Assert.StartsWith("Pos\tName\tClass\tEvents Completed\t", text[2]);
        Assert.Equal(new[] { "1|Ann Driver|STR|2|10|10|20|10" }, Rows(text[2], 0, 1, 2, 3, 4, 5, 6, 7));
        // Round 2, loaded as the standings are written, gains no class of round 1.
        Assert.Equal(0, ev.GetID());
        Assert.Null(ev.FindCarClass("HSX", false, null));
    }

    [Fact]
    public void ExportGridListsTheGroupsCarsWithCoDriversTogether()
    {
        Event ev = Sample("fil_grid");
        Entry(ev, "STR", "107", "Eve", false, ev.GetCurrentCourse(), 0, 53.0);

        // File->Export->Grid, past its file dialog.
        Assert.Equal("Grid for Heat 1\n\nGrid Position\tNumber\tIndex\tName\t\tCar\n\n2-driver cars\n" +
            "1\t7 STR\t0.825\tAnn Driver\t\t\n\t107 STR\t0.825\tEve Driver\t\t\n\nSS\n2\t9 SS\t0.850\tCy Driver\t\t\n\nSTR\n3\t8 STR\t0.825\tBob Driver\t\t\n",
            Save(s => Call(ev, "ExportGrid", s, ev.GetRunGroup(), true)).Replace("\r", ""));
        // Unpaired, a co-driver follows the other driver of the car in its class.
        Assert.Equal(new[] { "SS", "1\t9 SS", "STR", "2\t7 STR", "\t107 STR", "3\t8 STR" },
            Save(s => Call(ev, "ExportGrid", s, ev.GetRunGroup(), false)).Replace("\r", "").Split('\n').Skip(3)
                .Where(l => l.Length > 0).Select(l => string.Join("\t", l.Split('\t').Take(2))));
    }
}
