/*
 * Holds the shared state of a printing pass: the car classes and drivers being printed, index
 * cursors into them, line and column counters, per-column widths, line heights and a set of fonts.
 * The constructor builds only the fonts. All of them come from one Arial family.
 */
namespace TimingShared {
  public class Print {
    public CarClass[] mClasses;
    public Driver[] mDrivers;
    public int mClassIndex;
    public int mDriverIndex;
    public int mLineCount;
    public double mBestTime = -1;
    public double mLastTime;
    public int mCourse;
    public int mTrophies;
    public int mColumns;
    public bool mUseAll;
    public bool mNovice;
    public float[] mWidths;
    public System.Drawing.Font mLarge;
    public System.Drawing.Font mFont;
    public System.Drawing.Font mReg;
    public System.Drawing.Font mBold;
    public System.Drawing.Font mSmall;
    public System.Drawing.Font mSmallBold;
    public System.Drawing.FontFamily mFamily;
    public float mClassHeight;
    public float mMainHeight;
    public float mSplitHeight;
    public Print() {
      // The six fonts are 24 bold (mLarge), 14 bold (mFont), 10 bold, 10 regular, 8 regular and 8
      // bold. All reuse this family object.
      mFamily = new System.Drawing.FontFamily( "Arial" );
      mLarge = new System.Drawing.Font( mFamily, 24, System.Drawing.FontStyle.Bold );
      mFont = new System.Drawing.Font( mFamily, 14, System.Drawing.FontStyle.Bold );
      mBold = new System.Drawing.Font( mFamily, 10, System.Drawing.FontStyle.Bold );
      mReg = new System.Drawing.Font( mFamily, 10, System.Drawing.FontStyle.Regular );
      mSmall = new System.Drawing.Font( mFamily, 8, System.Drawing.FontStyle.Regular );
      mSmallBold = new System.Drawing.Font(mFamily, 8, System.Drawing.FontStyle.Bold );
    }
    /// <summary>
    /// These run in sequence from 0 (kWidthTrophy) to 11 (kWidthSplitTime), so kWidthCount, 12,
    /// equals the number of named slots before it.
    /// </summary>
    public static int kWidthTrophy = 0;
    public static int kWidthPos = 1;
    public static int kWidthNum = 2;
    public static int kWidthName = 3;
    public static int kWidthCar = 4;
    public static int kWidthTime = 5;
    public static int kWidthClass = 6;
    public static int kWidthIndex = 7;
    public static int kWidthBehind = 8;
    public static int kWidthPoints = 9;
    public static int kWidthSplitName = 10;
    public static int kWidthSplitTime = 11;
    public static int kWidthCount = 12;
    public System.Drawing.Pen mPen;
  }
}
