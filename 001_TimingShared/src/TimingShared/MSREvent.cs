namespace TimingShared {
  // MSREvent is used to store the header line of a .csv file. It contains the index for
  // each field so that you can import a file with the columns in any order and disregard
  // columns that you don't care about. This enables you to use the entry CSV file without
  // modifying it.
  // The header line will override the configuration for importing. This allows you to
  // change the format without the Announcer ever knowing or requiring another update.
  public class MSREvent {
    public int firstName = -1;       // Always contains the index base 0 for the first name
    public int lastName = -1;        // Always contains the index base 0 for the last name.
    /// <summary>
    /// fullName stands in for firstName and lastName when the file has only one name column.
    /// </summary>
    public int fullName = -1;        // Contains the index for a full name. (In place of first and last)
    public int address1 = -1;        // Always contains the index base 0 for Address 1
    public int address2 = -1;        // Always contains the index base 0 for Address 2
    public int city = -1;            // Always contains the index base 0 for city
    public int state = -1;           // Always contains the index base 0 for state
    /// <summary>
    /// cityState stands in for separate city and state columns.
    /// </summary>
    public int cityState = -1;       // Contains the index for a combined City, state.
    public int zip = -1;             // Always contains the index base 0 for zip
    public int color = -1;           // Always contains the index base 0 for car color
    public int make = -1;            // Always contains the index base 0 for car make
    public int model = -1;           // Always contains the index base 0 for car model
    public int year = -1;            // Always contains the index base 0 for car year
    /// <summary>
    /// The combined car columns are alternatives to make, model, year and color; which one is
    /// filled depends on the header that was read.
    /// </summary>
    public int makeModel = -1;       // Contains the index for a combined car make/model
    public int yearMakeModel = -1;   // Contains the index for a combined Year make model
    public int yearMakeModelColor = -1; // Contains the index for a combined Year make model color
    public int number = -1;          // Always contains the index base 0 for number
    public int carClass = -1;        // Always contains the index base 0 for carClass
    public int member = -1;          // Always contains the index base 0 for membership number
    public int uniqueID = -1;        // Always contains the index base 0 for the unique ID of the record
    public int index = -1;           // Contains the index base 0 for driver/car index
    public int novice = -1;          // Contains the index base 0 for an indicator of whether driver is a novice
    public int group = -1;           // Contains the index base 0 for an indicator of what group the driver is in
    public int[] car;                // Contains the index base 0 for an array of car info (when it's in separate columns)
    /// <summary>
    /// A row with fewer columns than count cannot be mapped safely with these indexes.
    /// </summary>
    public int count;                // Minimum number of columns the header must contain
    public bool isCSV = true;        // True if file is a CSV, false if tab delimited
    public bool splitCityState;      // True if the city/state are in the wrong order.
    public bool splitName;           // True if only a full name is available, false if first and last name are available.
    public bool mustHaveIndex;
  }
}
