/*
 * Holds the settings of one scheduled job as plain get/set properties with no checks or logic: a
 * begin and end value, an interval, begin and end times split into hour, minute and second, a
 * last-run value kept as text, an assembly-qualified name and a scheduler type.
 */
namespace MOSSControls
{
	public class HelperContainerJobDefinition
	{
		private int _begin;

		private int _end;

		private int _interval;

		private int _beginHour;

		private int _beginMinute;

		private int _beginSecond;

		private int _endHour;

		private int _endMinute;

		private int _endSecond;

		private string _lastRun;

		private string _assemblyQualifiedName;

		private JobSchedulerTypeEnum _schedulerType;

		/// <summary>
		/// None of the int setters check ranges, so a negative hour or a minute of 75 is stored as
		/// given.
		/// </summary>
		public int Begin
		{
			get { return _begin; }
			set { _begin = value; }
		}

		public int End
		{
			get { return _end; }
			set { _end = value; }
		}

		public int Interval
		{
			get { return _interval; }
			set { _interval = value; }
		}

		public int BeginHour
		{
			get { return _beginHour; }
			set { _beginHour = value; }
		}

		public int BeginMinute
		{
			get { return _beginMinute; }
			set { _beginMinute = value; }
		}

		public int BeginSecond
		{
			get { return _beginSecond; }
			set { _beginSecond = value; }
		}

		public int EndHour
		{
			get { return _endHour; }
			set { _endHour = value; }
		}

		public int EndMinute
		{
			get { return _endMinute; }
			set { _endMinute = value; }
		}

		public int EndSecond
		{
			get { return _endSecond; }
			set { _endSecond = value; }
		}

		/// <summary>
		/// ReadOnly(true) only makes designers such as a PropertyGrid show the value as read-only;
		/// the public setter still lets code change it.
		/// </summary>
		[System.ComponentModel.ReadOnly(true)]
		public string LastRun
		{
			get { return _lastRun; }
			set { _lastRun = value; }
		}

		[System.ComponentModel.ReadOnly(true)]
		public string AssemblyQualifiedName
		{
			get { return _assemblyQualifiedName; }
			set { _assemblyQualifiedName = value; }
		}

		public JobSchedulerTypeEnum SchedulerType
		{
			get { return _schedulerType; }
			set { _schedulerType = value; }
		}

		public HelperContainerJobDefinition()
		{
		}

		/// <summary>
		/// Sets only Begin and End; the other ints stay 0, the strings stay null and SchedulerType
		/// stays Minute.
		/// </summary>
		public HelperContainerJobDefinition( int begin, int end)
		{
			_begin = begin;
			_end = end;
		}



		/*
		 * Enumerador
		 */
		public enum JobSchedulerTypeEnum
		{
			/// <summary>
			/// Minute is 0, so it is the SchedulerType of any instance whose scheduler type was
			/// never set.
			/// </summary>
			Minute = 0,
			Hourly = 1,
			Daily = 2,
			Weekly = 3,
			Monthly = 4,
			Yearly = 5
		}

	}
}
