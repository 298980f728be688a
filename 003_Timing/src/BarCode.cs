/*
 * Turns the member number from the driver's info into a label that can print as a Code 128 barcode
 * or a QR code, with the supplied text and the driver's name above it. The constructor reads the
 * driver's info and, only when the member number is non-empty, Setup fills the pattern tables,
 * PrintBarCode splits the number into text and digit runs and builds mOutCodes with the checksum,
 * and GetPageSize sizes the label from those codes. It then shows a print preview, whose page
 * handler DoPrint draws the label from the same shared fields. The order matters: both GetPageSize
 * and DoPrint read mOutCodes, so PrintBarCode must run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using TimingShared;

namespace Timing
{
    class BarCode
    {
        /// <summary>
        /// With an empty member number nothing is built or shown, and mOutCodes stays null.
        /// </summary>
        public BarCode(string text, Driver driver, string printer, bool twoD)
        {
            mText = text;
            mTwoD = twoD;
            mInfo = driver.GetDriverInfo();
            if (mInfo.mMember.Length > 0)
            {
                Setup(printer);
            }
        }

        /// <summary>
        /// mCodes and mValues are keyed by character and mPatterns by symbol value; all three are
        /// filled together by AddA.
        /// </summary>
        private Dictionary<char, int[]> mCodes = new Dictionary<char, int[]>();
        private Dictionary<char, int> mValues = new Dictionary<char, int>();
        private Dictionary<int, int[]> mPatterns = new Dictionary<int, int[]>();
        /// <summary>
        /// Symbol values in print order: start, data, mode switches, checksum, stop.
        /// </summary>
        private List<int> mOutCodes;
        private DriverInfo mInfo;
        /// <summary>
        /// mWeight is the position multiplier for the next data symbol, and mSum is the running
        /// weighted checksum before the modulo.
        /// </summary>
        private int mWeight;
        private int mSum;
        private string mText;
        private bool mTwoD;
        /// <summary>
        /// mWidth is the label length used for the paper size, and mBarCodeWidth is the drawn
        /// width; they are set equal.
        /// </summary>
        private int mWidth;
        private int mBarCodeWidth;

        private static readonly int kStartB = 104;
        private static readonly int kStartC = 105;
        private static readonly int kCodeB = 100;
        private static readonly int kCodeC = 99;
        private static readonly int kStop = 106;
        
        private void Setup(string printer)
        {
            // The table registers the 107 symbol values 0 to 106, keyed both by value and by the
            // character used for it in text mode.
            AddA(0, ' ',  212222);
            AddA(1, '!',  222122);
            AddA(2, '"',  222221);
            AddA(3, '#',  121223);
            AddA(4, '$',  121322);
            AddA(5, '%',  131222);
            AddA(6, '&',  122213);
            AddA(7, '\'', 122312);
            AddA(8, '(',  132212);
            AddA(9, ')',  221213);
            AddA(10, '*', 221312);
            AddA(11, '+', 231212);
            AddA(12, ',', 112232);
            AddA(13, '-', 122132);
            AddA(14, '.', 122231);
            AddA(15, '/', 113222);
            AddA(16, '0', 123122);
            AddA(17, '1', 123221);
            AddA(18, '2', 223211);
            AddA(19, '3', 221132);
            AddA(20, '4', 221231);
            AddA(21, '5', 213212);
            AddA(22, '6', 223112);
            AddA(23, '7', 312131);
            AddA(24, '8', 311222);
            AddA(25, '9', 321122);
            AddA(26, ':', 321221);
            AddA(27, ';', 312212);
            AddA(28, '<', 322112);
            AddA(29, '=', 322211);
            AddA(30, '>', 212123);
            AddA(31, '?', 212321);
            AddA(32, '@', 232121);
            AddA(33, 'A', 111323);
            AddA(34, 'B', 131123);
            AddA(35, 'C', 131321);
            AddA(36, 'D', 112313);
            AddA(37, 'E', 132113);
            AddA(38, 'F', 132311);
            AddA(39, 'G', 211313);
            AddA(40, 'H', 231113);
            AddA(41, 'I', 231311);
            AddA(42, 'J', 112133);
            AddA(43, 'K', 112331);
            AddA(44, 'L', 132131);
            AddA(45, 'M', 113123);
            AddA(46, 'N', 113321);
            AddA(47, 'O', 133121);
            AddA(48, 'P', 313121);
            AddA(49, 'Q', 211331);
            AddA(50, 'R', 231131);
            AddA(51, 'S', 213113);
            AddA(52, 'T', 213311);
            AddA(53, 'U', 213131);
            AddA(54, 'V', 311123);
            AddA(55, 'W', 311321);
            AddA(56, 'X', 331121);
            AddA(57, 'Y', 312113);
            AddA(58, 'Z', 312311);
            AddA(59, '[', 332111);
            AddA(60, '\\',314111);
            AddA(61, ']', 221411);
            AddA(62, '^', 431111);
            AddA(63, '_', 111224);
            AddA(64, '`', 111422);
            AddA(65, 'a', 121124);
            AddA(66, 'b', 121421);
            AddA(67, 'c', 141122);
            AddA(68, 'd', 141221);
            AddA(69, 'e', 112214);
            AddA(70, 'f', 112412);
            AddA(71, 'g', 122114);
            AddA(72, 'h', 122411);
            AddA(73, 'i', 142112);
            AddA(74, 'j', 142211);
            AddA(75, 'k', 241211);
            AddA(76, 'l', 221114);
            AddA(77, 'm', 413111);
            AddA(78, 'n', 241112);
            AddA(79, 'o', 134111);
            AddA(80, 'p', 111242);
            AddA(81, 'q', 121142);
            AddA(82, 'r', 121241);
            AddA(83, 's', 114212);
            AddA(84, 't', 124112);
            AddA(85, 'u', 124211);
            AddA(86, 'v', 411212);
            AddA(87, 'w', 421112);
            AddA(88, 'x', 421211);
            AddA(89, 'y', 212141);
            AddA(90, 'z', 214121);
            AddA(91, '{', 412121);
            AddA(92, '|', 111143);
            AddA(93, '}', 111341);
            AddA(94, '~', 131141);
            AddA(95, 'Ã', 114113);
            AddA(96, 'Ä', 114311);
            AddA(97, 'Å', 411113);
            AddA(98, 'Æ', 411311);
            AddA(99, 'Ç', 113141);
            AddA(100,'È', 114131);
            AddA(101,'É', 311141);
            AddA(102,'Ê', 411131);
            AddA(103,'Ë', 211412);
            AddA(104,'Ì', 211214);
            AddA(105,'Í', 211232);
            AddA(106,'Î', 233111);

            // Builds mOutCodes, which GetPageSize reads on the next lines.
            PrintBarCode();

            PrintDocument pd = new PrintDocument();
            pd.PrintPage += new PrintPageEventHandler(DoPrint);
            pd.PrinterSettings.PrinterName = printer;
            pd.DefaultPageSettings.Landscape = true;
            GetPageSize(pd);
            // The paper's height is the computed barcode width, so the roll is cut to fit this
            // code.
            pd.DefaultPageSettings.PaperSize = new PaperSize("LabelRoll", 94, mWidth);
            pd.DefaultPageSettings.PaperSize.RawKind = 457;
            PrintPreviewDialog ppd = new PrintPreviewDialog();
            ppd.Document = pd;

            // Errors from the preview dialog are shown to the user.
            try
            {
                ppd.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Cannot print label");
            }
        }

        /// <summary>
        /// Splits a six-digit width pattern into its digits, most significant first. For example,
        /// 212222 gives {2,1,2,2,2,2}, which alternates bar and space widths in modules. The same
        /// value keys mPatterns, so duplicate characters or values throw.
        /// </summary>
        private void AddA(int value, char ch, int widths)
        {
            int[] trans = new int[6];

            for (int i = 5; i >= 0; i--)
            {
                trans[i] = widths % 10;
                widths /= 10;
            }

            mCodes.Add(ch, trans);
            mValues.Add(ch, value);
            mPatterns.Add(value, trans);
        }

        /// <summary>
        /// Adds each character's symbol value and adds value times position to mSum, advancing
        /// mWeight. A character missing from the table makes the dictionary lookup throw
        /// KeyNotFoundException.
        /// </summary>
        public void AddText(List<int> codes, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                int value = mValues[ch];
                mSum += value * mWeight++;
                codes.Add(value);
            }
        }

        /// <summary>
        /// Packs each pair of digits into one symbol, so "1234" becomes 12 and 34, each weighted
        /// like a text symbol. An odd-length string makes the final Substring throw, which is why
        /// PrintBarCode makes the digit count even first.
        /// </summary>
        public void AddDigits(List<int> codes, string text)
        {
            for (int i = 0; i < text.Length; i += 2)
            {
                int value = Convert.ToInt32(text.Substring(i, 2));
                mSum += value * mWeight++;
                codes.Add(value);
            }
        }

        private void GetPageSize(PrintDocument doc)
        {
            // Each module is drawn 2 units wide, matching sx in DoPrint.
            int scale = 2;
            int width = 0;

            // Leading quiet zone of 10 modules, mirrored by DoPrint's starting offset.
            width += scale * 10;
            foreach (int c in mOutCodes)
            {
                foreach (int w in mPatterns[c])
                {
                    width += scale * w;
                }
            }
            // Trailing 12 modules: the 2-module final bar DoPrint draws after the stop pattern
            // plus a 10-module quiet zone. With two codes whose patterns each sum to 11 modules,
            // the width is 20 + 44 + 24 = 88 before margins.
            width += scale * 12;

            // Add X margins so they're confined when printed.
            mBarCodeWidth = width + (int)Math.Ceiling(doc.DefaultPageSettings.HardMarginX * 2);
            mWidth = mBarCodeWidth;
        }

        private void DoPrint(Object sender, PrintPageEventArgs ev)
        {
            FontFamily family = new FontFamily("Arial");
            Font font = new Font(family, 12);
            Font barCodeIdFont = new Font(family, 6, FontStyle.Bold);

            string fullName = mInfo.GetFullName();

            SizeF size;
            float overallHeight = 0f;
            float heightIds = 0;

            // The caption is optional; with no caption its height stays 0, so only the ID lines
            // push the bars down.
            if ((mText != null) && (mText.Length > 0))
            {
                size = ev.Graphics.MeasureString(mText, font);
                overallHeight = size.Height;
                ev.Graphics.DrawString(mText, font, Brushes.Black, 0, 0);
            }

            // The full name and member number are right-aligned inside the hard margins, one above
            // the other in the small bold font.
            size = ev.Graphics.MeasureString(fullName, barCodeIdFont);
            heightIds = size.Height;
            int idx = (int)((ev.PageBounds.Width - ev.PageSettings.HardMarginX * 2) - size.Width);

            int y = (int)size.Height;
            ev.Graphics.DrawString(fullName, barCodeIdFont, Brushes.Black, idx, 0);

            size = ev.Graphics.MeasureString(mInfo.mMember, barCodeIdFont);
            heightIds += size.Height;

            idx = (int)((ev.PageBounds.Width - ev.PageSettings.HardMarginX * 2) - size.Width);
            ev.Graphics.DrawString(mInfo.mMember, barCodeIdFont, Brushes.Black, idx, y);
            font.Dispose();
            barCodeIdFont.Dispose();
            family.Dispose();

            // The symbol starts below whichever column is taller, caption or the two ID lines.
            if (heightIds > overallHeight)
            {
                overallHeight = heightIds;
            }

            y = (int)overallHeight;
            // Bars fill the rest of the page height inside the top and bottom hard margins.
            int h = ev.PageBounds.Height - 2 * (int)ev.PageSettings.HardMarginY - y;
            int sx = 2;

            if (mTwoD)
            {
                // The member number as a QR code, its modules as squares filling the label's height,
                // its shorter side (Mono gives a landscape page upright bounds).
                ZXing.Common.BitMatrix matrix = new ZXing.QrCode.QRCodeWriter().encode(mInfo.mMember, ZXing.BarcodeFormat.QR_CODE, 0, 0);
                // Module size is integer-divided by the matrix height, so a page too short for the
                // matrix gives 0 and draws nothing visible.
                int m = (Math.Min(ev.PageBounds.Width, ev.PageBounds.Height) - 2 * (int)ev.PageSettings.HardMarginY - y) / matrix.Height;
                for (int r = 0; r < matrix.Height; r++)
                {
                    for (int c = 0; c < matrix.Width; c++)
                    {
                        // The matrix is indexed [column, row], so c is x and r is y.
                        if (matrix[c, r])
                        {
                            ev.Graphics.FillRectangle(Brushes.Black, c * m, y + r * m, m, m);
                        }
                    }
                }
                return;
            }

            // This offset is 0 because mWidth equals mBarCodeWidth.
            idx = (mWidth - mBarCodeWidth) / 2;

            idx += sx * 10;
            foreach (int c in mOutCodes)
            {
                int[] widths = mPatterns[c];
                // Each pattern starts with a bar and alternates bar and space, so only every other
                // width is filled, but all widths advance idx.
                bool fill = true;
                foreach (int w in widths)
                {
                    if (fill)
                    {
                        Rectangle rc = new Rectangle(idx, y, sx * w, h);
                        ev.Graphics.FillRectangle(Brushes.Black, rc);
                    }
                    fill = !fill;
                    idx += (sx * w);
                }
            }

            // Stop needs one more black segment on the end.
            Rectangle rc2 = new Rectangle(idx, y, sx * 2, h);
            ev.Graphics.FillRectangle(Brushes.Black, rc2);

        }

        private void PrintBarCode()
        {
            // The member number is split into leading letters, a digit run and trailing letters,
            // so that "AB1234CD" gives "AB", "1234" and "CD".
            string alphaParam = "";
            string startDigits = "";
            string endText = "";

            int i = 0;

            // Single characters are first.
            for ( ; i < mInfo.mMember.Length; i++)
            {
                char ch = mInfo.mMember[i];
                if (char.IsLetter(ch))
                {
                    alphaParam += ch;
                }
                else
                {
                    break;
                }
            }

            // Digits at start.
            for ( ; i < mInfo.mMember.Length; i++)
            {
                char ch = mInfo.mMember[i];
                if (char.IsDigit(ch))
                {
                    startDigits += ch;
                }
                else
                {
                    break;
                }
            }

            // End single characters.
            for (; i < mInfo.mMember.Length; i++)
            {
                char ch = mInfo.mMember[i];
                if (char.IsLetter(ch))
                {
                    endText += ch;
                }
                else
                {
                    break;
                }
            }

            // There are more non-digit charatcters so need to do all characters.
            if (i < mInfo.mMember.Length)
            {
                // A digit run of 6 or more keeps its compact digit encoding, and everything after
                // it goes into text mode. With a shorter run, as in "AB12-3", the whole member
                // number is sent as text.
                if ((startDigits.Length >= 6))
                {
                    for ( ; i < mInfo.mMember.Length; i++)
                    {
                        endText += mInfo.mMember[i];
                    }
                }
                else
                {
                    alphaParam = mInfo.mMember;
                    startDigits = "";
                    endText = "";
                }
            }

            // Code C has to have an even number of digits, so move to a text field.
            if ((startDigits.Length % 2) == 1)
            {
                // With leading text, the first digit joins that text; otherwise the last digit
                // moves to the front of the trailing text, so "123" gives digits "12" and text
                // "3".
                if (alphaParam.Length > 0)
                {
                    alphaParam += startDigits[0];
                    startDigits = startDigits.Substring(1);
                }
                else
                {
                    char last = startDigits[startDigits.Length - 1];
                    endText = last + endText;
                    startDigits = startDigits.Substring(0, startDigits.Length - 1);
                }
                // A single digit leaves no digit run, so the trailing text joins alphaParam and
                // all of it is encoded as text, as with "5X" or "A5B".
                if (startDigits.Length == 0)
                {
                    alphaParam += endText;
                }
            }

            // The start value is added with weight 1, and data symbols count from position 1.
            mWeight = 1;
            mSum = 0;
            mOutCodes = new List<int>();

            // Text first starts in text mode and switches to digits if a digit run follows; a
            // label made only of digits starts directly in digit mode.
            if (alphaParam.Length > 0)
            {
                mSum += kStartB;
                mOutCodes.Add(kStartB);
                AddText(mOutCodes, alphaParam);
                if (startDigits.Length > 0)
                {
                    // The switch symbol takes a position weight like a data symbol.
                    mSum += kCodeC * mWeight++;
                    mOutCodes.Add(kCodeC);
                }
            }
            else
            {
                mSum += kStartC;
                mOutCodes.Add(kStartC);
            }

            if ((startDigits.Length > 0))
            {
                AddDigits(mOutCodes, startDigits);

                // Trailing text is reached only after a digit run, so it needs a switch back to
                // text mode.
                if (endText.Length > 0)
                {
                    mSum += (kCodeB * mWeight++);
                    mOutCodes.Add(kCodeB);
                    AddText(mOutCodes, endText);
                }
            }

            // For "123", the symbols are 105, 12, 100 (weight 2) and '3' = 19 (weight 3), so the
            // sum is 105 + 12 + 200 + 57 = 374, and 374 % 103 = 65 is appended before the stop
            // symbol.
            mSum %= 103;
            mOutCodes.Add(mSum);
            mOutCodes.Add(kStop);
        }
    }
}
