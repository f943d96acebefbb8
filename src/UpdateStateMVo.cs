namespace Resource{
	/// <summary>
	/// The model that the game's updater fills and the view reads.
	/// </summary>
	public class UpdateStateMVo
	{
		public UpdateState m_updateState;
		public long m_currentUncompressSize;
		public long m_totalUncompressSize;
		/// <summary>Files finished, and all files to download.</summary>
		public int m_currentUpdateCount;
		public int m_totalUpdateCount;
		/// <summary>Bytes of the finished files, and of all files.</summary>
		public float m_currentUpdateSize;
		public float m_totalUpdateSize;
		/// <summary>Bytes of the file in flight.</summary>
		public float m_currentBytesDownloaded;
		/// <summary>From 0 to 1.</summary>
		public float m_currentDownloadPercentages;
	}
}
