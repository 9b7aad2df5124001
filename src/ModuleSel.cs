using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace sqlProc
{
    static partial class ModuleSel
    {
        static string filepath = Application.StartupPath;

		static string[] sArr;
		/// <summary>
		/// Reads new rows from the SQLite call_list table, passes each distinct caller starting
		/// with "010" to getSrc with myid in the query string, and saves the last lo_seqno read to
		/// ktidx.txt so the next run resumes after it; it always returns null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
		private static string get_kt(string myid)
		{
			string sql;
			// An empty value means there is no saved checkpoint, and then only the single newest
			// row is read.
			string lastSeq = "";
			string dbPath;
			string baseDir = System.AppDomain.CurrentDomain.BaseDirectory;

			// FileSystem.Dir returns an empty string when the file does not exist.
			if (Operators.CompareString(FileSystem.Dir(baseDir + "ktidx.txt", FileAttribute.Normal), "", false) != 0)
			{
				var sr = new StreamReader(baseDir + "ktidx.txt", System.Text.Encoding.Default);
				lastSeq = sr.ReadLine();
				sr.Close();
			}

			dbPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles) + "\\KT CallManager office\\KTOpenAPI\\KPD_API.dat";

			if (Operators.CompareString(FileSystem.Dir(dbPath, FileAttribute.Normal), "", false) == 0)
			{
				// Falls back to the 32-bit Program Files folder when the first path has no file.
				dbPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86) + "\\KT CallManager office\\KTOpenAPI\\KPD_API.dat";
			}

			if (Operators.CompareString(FileSystem.Dir(dbPath, FileAttribute.Normal), "", false) != 0)
			{
				var con = new System.Data.SQLite.SQLiteConnection("Data Source=" + dbPath + ";Version=3;");
				try
				{
					con.Open();
					if (Operators.CompareString(lastSeq, "", false) == 0)
					{
						sql = "select lo_seqno,cl_caller from call_list order by lo_seqno desc limit 1";
					}
					else
					{
						sql = "select lo_seqno,cl_caller from call_list where lo_seqno > @seq order by lo_seqno ";
					}

					using (System.Data.SQLite.SQLiteCommand comd = new System.Data.SQLite.SQLiteCommand(sql, con))
					{
						if (Operators.CompareString(lastSeq, "", false) != 0)
						{
							comd.Parameters.AddWithValue("@seq", lastSeq);
						}

						System.Data.SQLite.SQLiteDataReader rd = comd.ExecuteReader();

						// sql is reused as a comma-bounded list of callers already sent, so a
						// number is matched as ",number,"; after 0101234 it holds ",0101234," and
						// a repeat of that number is skipped.
						sql = ",";

						try
						{
							using (rd)
							{
								while (rd.Read())
								{
									// Updated for every row, not only matching ones, so the
									// checkpoint moves past skipped rows; ascending order leaves
									// it at the highest.
									lastSeq = Convert.ToString(rd[0]);
									if (Operators.CompareString(Strings.Mid(Convert.ToString(rd[1]), 1, 3), "010", false) == 0 && Strings.InStr(sql, "," + Convert.ToString(rd[1]) + ",", Microsoft.VisualBasic.CompareMethod.Binary) < 1)
									{
										sql = Convert.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(sql, rd[1]), ","));
										getSrc(Convert.ToString(Operators.ConcatenateObject("http://crm.example/manage/mms/set_phone.php?userid=" + myid + "&gogag_phone=", rd[1])));
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Read errors are swallowed, and lastSeq keeps the last row read
							// before the failure.
							ProjectData.SetProjectError(ex);
							ProjectData.ClearProjectError();
						}

						con.Close();
					}
				}
				finally
				{
					con.Dispose();
				}

				if (Operators.CompareString(lastSeq, "", false) != 0)
				{
					using (StreamWriter sw = new StreamWriter(baseDir + "ktidx.txt", false, System.Text.Encoding.Default))
					{
						sw.Write(lastSeq);
					}
				}
			}
			return null;
		}


	}
}
