using System;
using System.Xml;
using System.Globalization;
// Debug is in DRASAREX
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Abstract for ALL types of Method Resources within an Orbit Profile
    /// </summary>
    internal abstract class MethodResource
    {
        #region sync Events

        private EventHandler<ScheduleTaskCompletedArgs> localScheduleTaskCompleted;
        private readonly object eventLocker = new object();

        public event EventHandler<ScheduleTaskCompletedArgs> ScheduleTaskCompleted
        {
            add { lock (eventLocker) { localScheduleTaskCompleted += value; } }
            remove { lock (eventLocker) { localScheduleTaskCompleted -= value; } }
        }

        private void RaiseScheduleTaskCompleted(ScheduleTaskCompletedArgs args)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot leave a null to invoke. Handlers run on the
            // caller's thread, which for ResourceMethodResource is the resource's own background
            // thread.
            EventHandler<ScheduleTaskCompletedArgs> handler = localScheduleTaskCompleted;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        /// <summary>
        /// This method needs to be called at the end of any method run-type, to indicate that the 
        /// MR is complete
        /// </summary>
        public virtual void Run()
        {
            this.RaiseScheduleTaskCompleted(new ScheduleTaskCompletedArgs());
        }

        #region Fields
        /// <summary>
        /// In whole seconds. It is used both by SafeEndTime and by CalculateSafeEndTime, so both
        /// give the same margin.
        /// </summary>
        int schedulingSafetyMargin = 6;//seconds
        /// <summary>
        /// Index within the Method
        /// </summary>
        private int index;
        /// <summary>
        /// The day and time to start at (UTC)
        /// </summary>
        protected DateTime start;
        /// <summary>
        /// Used only for those resources that form part of a sequence
        /// </summary>
        private double cumulativeDurationOffset;
        /// <summary>
        /// The duration in seconds
        /// </summary>
        private double duration;
        private double offset;
        /// <summary>
        /// The beginning of the method runtype
        /// </summary>
        private DateTime beginTime;
        /// <summary>
        /// The end of the method runtype
        /// </summary>
        private DateTime endTime;
        /// <summary>
        /// A unique ID for each instance of a Resource
        /// </summary>
        private Guid guid;
        /// <summary>
        /// Resource Identity from the Profile
        /// </summary>
        private string extID;
        #endregion

        /// <summary>
        /// Duration starts at 0 and MethodStartTime is not set. BeginTime and EndTime stay at
        /// default(DateTime) until MethodStartTime is assigned.
        /// </summary>
        protected MethodResource(int index, double offset, Guid guid, string externalID)
        {
            this.index = index;
            this.offset = offset;
            this.guid = guid;
            this.extID = externalID;
            cumulativeDurationOffset = 0.0;
        }

        #region Properties
        /// <summary>
        /// Position in method array
        /// </summary>
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Day and time of the start of the Method in UTC
        /// </summary>
        public DateTime MethodStartTime
        {
            get { return start; }
            set
            {
                start = value;
                // BeginTime and EndTime are fixed here only, from the Offset and Duration current
                // at that moment. Changing Duration or OffSet later does not move them until
                // MethodStartTime is set again. Example: start 12:00:00, offset 30, duration 8
                // gives begin 12:00:30, end 12:00:38.
                this.beginTime = value.Add(TimeSpan.FromSeconds(offset));
                this.endTime = beginTime.Add((TimeSpan.FromSeconds(duration)));
            }
        }

        /// <summary>
        /// A sequential, cumulative in seconds of the duration of all resources thus far 
        /// in the profile that contain resources. 
        /// It is used to increment ONLY sequential resources (which are those defined as sequential), 
        /// and allows us to have the correct, cumulative, absolute, UTC time value for those 
        /// sequentail type resources - overriding the defined base, relative time.
        /// </summary>
        public double CumulativeDurationOffset
        {
            get { return cumulativeDurationOffset; }
            set { cumulativeDurationOffset = value; }
        }

        /// <summary>
        /// Duration time in seconds
        /// </summary>
        public double Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public double OffSet
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Start time of the MR. This IS NOT the method start time
        /// </summary>
        public DateTime BeginTime
        {
            get { return beginTime; }
        }

        /// <summary>
        /// End time of the MR. This IS NOT the total method resource run-time (which is the original duration + offset of the method rt)
        /// </summary>
        public DateTime EndTime
        {
            get { return endTime; }
        }

        public DateTime SafeEndTime
        {
            // Adds the fixed margin of schedulingSafetyMargin seconds (6) to EndTime. Example: end
            // 12:00:38 gives a safe end of 12:00:44.
            get { return EndTime.Add(new TimeSpan(0, 0, schedulingSafetyMargin)); }
        }
        public int SchedulingSafetyMargin
        {
            get { return schedulingSafetyMargin; }
        }
        #endregion

        #region Calculations
        /// <summary>
        /// Including the OffSet, the beginning of the MR
        /// </summary>
        /// <param name="methodStartTime">When the method starts</param>
        /// <returns>UTC Date-Time</returns>
        public DateTime CalculateBeginTime(DateTime methodStartTime)
        {
            return methodStartTime.Add(TimeSpan.FromSeconds(offset));
        }
        /// <summary>
        /// Including the OffSet, the end of the MR
        /// </summary>
        /// <param name="methodStartTime">When the method starts</param>
        /// <returns>UTC Date-Time</returns>
        public DateTime CalculateEndTime(DateTime methodStartTime)
        {
            return methodStartTime.Add(TimeSpan.FromSeconds(offset + duration));
        }
        public DateTime CalculateSafeEndTime(DateTime methodStartTime)
        {
            // Unlike SafeEndTime, this works from the argument and the current offset and
            // duration, not from the stored endTime. Example: start 12:00:00, offset 30, duration
            // 8 gives 12:00:44.
            return methodStartTime.Add(TimeSpan.FromSeconds(offset + duration + schedulingSafetyMargin));
        }
        /// <summary>
        /// Given an MR's beginTime, calculates the expected method's start time.
        /// NOTE: This assumes it's the first resource in the orbit profile!
        /// </summary>
        /// <param name="thisMRBeginTime">Resource's begin time</param>
        public DateTime CalculateMethodStartTimeFromBeginTime(DateTime thisMRBeginTime)
        {
            // This is the reverse of CalculateBeginTime. It ignores CumulativeDurationOffset, so
            // it only holds when that offset plays no part.
            return thisMRBeginTime.Subtract(TimeSpan.FromSeconds(offset));
        }
        /// <summary>
        /// Given an MR's endTime, calculates the expected method's start time
        /// NOTE: This assumes it's the first resource in the orbit profile!
        /// </summary>
        /// <param name="thisMREndTime">RMs end time</param>
        public DateTime CalculateMethodStartTimeFromEndTime(DateTime thisMREndTime)
        {
            // This is the reverse of CalculateEndTime. Example: end 12:00:38, offset 30, duration
            // 8 gives 12:00:00.
            return thisMREndTime.Subtract(TimeSpan.FromSeconds(duration + offset));
        }
        #endregion

        #region Unique Properties
        /// <summary>
        /// Unique identifier
        /// </summary>
        public Guid GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        /// <summary>
        /// External Resource identifier
        /// </summary>
        public string ExternalID
        {
            get { return extID; }
            set { extID = value; }
        }
        #endregion

        #region To Xml
        /// <summary>
        /// Method Resource Xml illustration
        /// </summary>
        public XmlElement ToXml(XmlElement parent)
        {
            // The element is appended to parent before its attributes are set, so parent must
            // belong to a document. A null OwnerDocument throws here.
            XmlElement mrElement = parent.OwnerDocument.CreateElement("MethodResource");
            parent.AppendChild(mrElement);

            XmlAttribute idAtt = parent.OwnerDocument.CreateAttribute("ID");
            idAtt.Value = this.extID;
            mrElement.Attributes.Append(idAtt);

            XmlAttribute indexAtt = parent.OwnerDocument.CreateAttribute("Index");
            indexAtt.Value = this.index.ToString(CultureInfo.InvariantCulture);
            mrElement.Attributes.Append(indexAtt);

            XmlAttribute startAtt = parent.OwnerDocument.CreateAttribute("MethodStartUTC");
            // The "o" round-trip format keeps the DateTime Kind, so UTC values are written with a
            // Z suffix.
            startAtt.Value = this.start.ToString("o");
            mrElement.Attributes.Append(startAtt);

            XmlAttribute begAtt = parent.OwnerDocument.CreateAttribute("BeginUTC");
            begAtt.Value = this.beginTime.ToString("o");
            mrElement.Attributes.Append(begAtt);

            XmlAttribute endAtt = parent.OwnerDocument.CreateAttribute("EndUTC");
            endAtt.Value = this.endTime.ToString("o");
            mrElement.Attributes.Append(endAtt);

            XmlAttribute ofAtt = parent.OwnerDocument.CreateAttribute("Offset");
            ofAtt.Value = this.offset.ToString(CultureInfo.InvariantCulture);
            mrElement.Attributes.Append(ofAtt);

            XmlAttribute durAtt = parent.OwnerDocument.CreateAttribute("Duration");
            durAtt.Value = this.duration.ToString(CultureInfo.InvariantCulture);
            mrElement.Attributes.Append(durAtt);

            return mrElement;
        }
        #endregion
    }
}
