namespace JaldeMex.Omega.AppPreferences.AppSettings
{
	/// <summary>
	/// Teacher mode: off unless set; like admin mode it shows the download of the application only.
	/// </summary>
	public sealed class TeacherMode
	{
		public static TeacherMode Instance { get; } = new TeacherMode();

		private TeacherMode()
		{
		}

		public bool IsTeacher { get; set; }
	}
}
