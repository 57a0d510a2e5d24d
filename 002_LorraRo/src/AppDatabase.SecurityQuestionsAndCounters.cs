using SQLite;

namespace LorraRo
{
	public partial class AppDatabase
	{
		/// <summary>
		/// this method getting the first text setting (StatusQueryOne)
		/// </summary>
		/// <returns>the value, or an empty string when missing or on failure</returns>
		public async Task<string> GetSecurityQuestion1SettingAsync()
		{
			SQLiteAsyncConnection? conn = null;
			try
			{
				try
				{
					// The assignment sits inside the condition so the finally block sees the
					// opened connection even when the query later fails.
					if ((conn = await OpenDataBaseAsync()) != null)
					{
						// Only the first row is read; any further rows in the table are ignored.
						var li = await conn.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
						if (li.Count() != 0)
						{
							// A null value and an empty stored value both come back as an empty
							// string, so callers cannot tell them apart.
							if (!string.IsNullOrEmpty(li[0].StatusQueryOne))
								return li[0].StatusQueryOne;
							else
								return "";
						}
						else
							return "";
					}
					else
						return "";
				}
				catch (Exception)
				{
					return "";
				}
			}
			finally
			{
				// The connection is assigned inside the try, so it is closed here whether the read
				// returned a value, found no row, or threw.
				if (conn != null)
					await conn.CloseAsync();
			}
		}

		/// <summary>
		/// this method getting the second text setting (StatusQueryTwo)
		/// </summary>
		/// <returns>the value, or an empty string when missing or on failure</returns>
		public async Task<string> GetSecurityQuestion2SettingAsync()
		{
			SQLiteAsyncConnection? conn = null;
			try
			{
				try
				{
					if ((conn = await OpenDataBaseAsync()) != null)
					{
						var li = await conn.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
						if (li.Count() != 0)
						{
							if (!string.IsNullOrEmpty(li[0].StatusQueryTwo))
								return li[0].StatusQueryTwo;
							else
								return "";
						}
						else
							return "";
					}
					else
						return "";
				}
				catch (Exception)
				{
					return "";
				}
			}
			finally
			{
				if (conn != null)
					await conn.CloseAsync();
			}
		}

		/// <summary>
		/// this method getting the SearchFilterType value
		/// </summary>
		/// <returns>-1 when the database can't be opened, 0 when there is no row, -2 on failure</returns>
		public async Task<int> GetServerComFailedTimes()
		{
			// Unlike the other readers, failures here are distinguishable: -1 means the database
			// could not be opened, 0 means no settings row, and -2 means the query threw. A stored
			// value can also be 0 or negative, so callers cannot always tell it from these codes.
			SQLiteAsyncConnection? conn = null;
			try
			{
				try
				{
					if ((conn = await OpenDataBaseAsync()) != null)
					{
						var li = await conn.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
						if (li.Count() != 0)
							return li[0].SearchFilterType;
						else
							return 0;
					}
					else
						return -1;
				}
				catch (Exception)
				{
					return -2;
				}
			}
			finally
			{
				if (conn != null)
					await conn.CloseAsync();
			}
		}

		/// <summary>
		/// this method getting the StartingStarCount value
		/// </summary>
		/// <returns>the value, or 0 when missing or on failure</returns>
		public async Task<int> GetServiceServerCode()
		{
			// A missing row, a failed open and a thrown query all return 0, the same as a stored
			// 0.
			SQLiteAsyncConnection? conn = null;
			try
			{
				try
				{
					if ((conn = await OpenDataBaseAsync()) != null)
					{
						var li = await conn.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
						if (li.Count() != 0)
							return li[0].StartingStarCount;
						else
							return 0;
					}
					else
						return 0;
				}
				catch (Exception)
				{
					return 0;
				}
			}
			finally
			{
				if (conn != null)
					await conn.CloseAsync();
			}
		}

		/// <summary>
		/// this method getting the TotalLoadFailureCount value
		/// </summary>
		/// <returns>the value, or 0 when missing or on failure</returns>
		public async Task<int> GetFourthSetting()
		{
			SQLiteAsyncConnection? conn = null;
			try
			{
				try
				{
					if ((conn = await OpenDataBaseAsync()) != null)
					{
						var li = await conn.QueryAsync<Models.AppSettings>("SELECT * FROM APPSETTINGS");
						if (li.Count() != 0)
							return li[0].TotalLoadFailureCount;
						else
							return 0;
					}
					else
						return 0;
				}
				catch (Exception)
				{
					return 0;
				}
			}
			finally
			{
				if (conn != null)
					await conn.CloseAsync();
			}
		}

	}
}
