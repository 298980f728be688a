/*
 * Carries one change message as a flat set of public fields, built by one of four constructors.
 * Each constructor stamps a different mKind value, from 1 to 4, and fills only its own subset of
 * fields. Fields a constructor does not touch keep their default zero, null, false or
 * DateTime.MinValue. Several fields are shared between kinds with different meanings, so a reader
 * must check mKind before trusting any field.
 */
using System;

namespace TimingShared {
  class Notify {
    public int mKind;
    public string mAction;
    public int mRunGroup;
    public double mTime;
    public double mSplit1;
    public double mSplit2;
    public int mRunID;
    public int mDriverID;
    public int mCarClassID;
    public int mIndexClassID;
    public DateTime mCreated;
    public int mCones;
    public int mGates;
    public bool mDNF;
    public string mNumber;
    public int mState;
    public int mCommand;
    public int mCommandIndex;
    public int mCourse;
    public string mName;
    public String mDescription;
    public String mCategory;
    public double mIndex;
    public int mCodriver;
    public DriverInfo mDriverInfo;
    public bool mNovice;
    public Notify(string action, string name, int id, int currentRunGroup, int currentCourse, double lastTime) {
      // mKind is the only record of which constructor ran, and so of which of the other fields
      // carry data.
      mKind = 1;
      mAction = action;
      mName = name;
      mRunID = id;
      mRunGroup = currentRunGroup;
      mCourse = currentCourse;
      // In this kind mTime holds the last time passed in; the kind-2 constructor stores a raw run
      // time in the same field.
      mTime = lastTime;
    }
    public Notify(string action, int runID, int driverID, int runGroup, DateTime created, double rawTime, int cones, int gates, bool dnf, int course, double split1, double split2) {
      mKind = 2;
      mAction = action;
      mRunID = runID;
      mDriverID = driverID;
      mRunGroup = runGroup;
      mCreated = created;
      mTime = rawTime;
      mCones = cones;
      mGates = gates;
      mDNF = dnf;
      mCourse = course;
      mSplit1 = split1;
      mSplit2 = split2;
    }
    public Notify(string action, int driverID, int carClassID, int indexClassID, string number, int runGroupID, int state, int command, int commandIndex, int codriver, DriverInfo info) {
      mKind = 3;
      mAction = action;
      mDriverID = driverID;
      mCarClassID = carClassID;
      mIndexClassID = indexClassID;
      mNumber = number;
      // Every one of the four constructors sets mRunGroup, each from a differently named
      // parameter.
      mRunGroup = runGroupID;
      mState = state;
      mCommand = command;
      mCommandIndex = commandIndex;
      mCodriver = codriver;
      mDriverInfo = info;
    }
    public Notify(string action, int carClassID, string name, double index, string description, string category, int rungroupID, bool novice) {
      mKind = 4;
      mAction = action;
      mCarClassID = carClassID;
      // mName is also used by kind 1, there for the name argument of that message.
      mName = name;
      mIndex = index;
      mDescription = description;
      mCategory = category;
      mRunGroup = rungroupID;
      mNovice = novice;
    }
  }
}
