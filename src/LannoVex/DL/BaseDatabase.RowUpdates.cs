/*
 * Applies one row from a JSON payload to a SQLite table, choosing insert, replace, delete or
 * partial update from the row's "rTD" code and recording problems in an issue list instead of
 * failing. Row writes and connection closing all take one static lock. Closing first waits a
 * bounded time for the main background queue to drain. The file also rewrites rich-text blob
 * columns whose stored bytes are base64 text into the decoded bytes, one row at a time, through a
 * generated UPDATE.
 */
using LannoVex.DAL;
using LannoVex.Extensions;
using LannoVex.internalTable;
using LannoVex.SQLite;
using LannoVex.TaskManagement.BackgroundProcessingQueue;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace LannoVex.DL
{
	internal partial class BaseDatabase : SQLiteConnection
	{
		/// <summary>
		/// Static, so it serializes SaveJsonItem, SingleFieldUpdateWithLock and CloseConnection
		/// across every BaseDatabase instance, not just within one.
		/// </summary>
		private static readonly object Locker = new object();

		/// <summary>
		/// Mutates the caller's dictionary: "rTD" is removed, and "pkt" and "_ilou" timestamp
		/// entries may be added. Returns the result of the underlying write, 1 when a case is only
		/// logged as an issue, or 0 for an unknown code.
		/// </summary>
		public int SaveJsonItem(ref Dictionary<string, object> rowColumnValues, TableMapping map, ref List<SaveJSONItemsIssue> toDoIssues)
		{
			lock (Locker)
			{
				if (toDoIssues == null)
				{
					toDoIssues = new List<SaveJSONItemsIssue>();
				}

				var iRowToDo = 0;
				// A missing key leaves iRowToDo at 0, so the row is treated as an insert; a
				// present value must be a boxed int for the cast to succeed.
				rowColumnValues.TryGetValue("rTD", out var rowToDoObject);

				if (rowToDoObject != null)
					iRowToDo = (int)rowToDoObject;

				// Removed so the code is not treated as a column in the generated SQL.
				rowColumnValues.Remove("rTD");

				if (iRowToDo == 2 || (iRowToDo == 3 && map.Columns.Any(x => x.ColumnType == typeof(byte[]))))
				{
					AsyncDownloadManagement.ProcessRowForSingleFieldUpdate(iRowToDo, ref rowColumnValues, ref map);

					//for initially loaded data (@isk transferrer = 0, when a single row get's update,
					//it is executed when all other data is already inside the table. So there is no
					//need for updating all other columns inside the row with only tmp-vals.
					if (iRowToDo == 3 && rowColumnValues.Keys.All(fieldId => map.PKs.Any(x => x.Name.Equals(fieldId))))
						return 1;
				}


				switch (iRowToDo)
				{
					//Insert
					case 0:
						// A zero count of rows with these primary keys means a plain insert;
						// otherwise an issue is logged and the row is written as an update
						// instead.
						if (ExecuteScalarSqlScript(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs)) == 0)

							return Insert(ref rowColumnValues, ref map);

						toDoIssues.Add(new SaveJSONItemsIssue
						{
							DataMember = map.Name,
							RowToDo = iRowToDo,
							PKValues = FillPKValues(ref rowColumnValues, map.PKs),
							Issue = "row already exists"
						});

						// Only adds "pkt" when the table has that column and the payload lacks it,
						// so a present value is kept.
						if (map.Columns.Any(x => x.Name == "pkt") &&
							!rowColumnValues.ContainsKey("pkt"))
							rowColumnValues.Add("pkt", 0);

						// Dictionary.Add throws if the payload already carries one of these
						// "_ilou" keys.
						foreach (var column in map.Columns.Where(x => x.Name.Contains("_ilou")))
						{
							rowColumnValues.Add(column.Name, DateTime.UtcNow.Ticks);
						}

						return Update(ref rowColumnValues, ref map);

					//if there is an existing row, replace it, this record is complete
					case 1:
						// Mirror of case 0: an existing row is updated, and a missing one is
						// logged and then inserted.
						if (ExecuteScalarSqlScript(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs)) > 0)
						{
							if (map.Columns.Any(x => x.Name == "pkt") &&
								!rowColumnValues.ContainsKey("pkt"))
								rowColumnValues.Add("pkt", 0);

							foreach (var column in map.Columns.Where(x => x.Name.Contains("_ilou")))
							{
								rowColumnValues.Add(column.Name, DateTime.UtcNow.Ticks);
							}

							return Update(ref rowColumnValues, ref map);
						}

						toDoIssues.Add(new SaveJSONItemsIssue
						{
							DataMember = map.Name,
							RowToDo = iRowToDo,
							PKValues = FillPKValues(ref rowColumnValues, map.PKs),
							Issue = "row doesn't exist"
						});

						return Insert(ref rowColumnValues, ref map);


					//delete
					case 2:


						// A row that is already gone is not logged at all; the delete still
						// reports 1.
						if (ExecuteScalarSqlScript(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs)) > 0)
						{
							// A delete that affects other than one row is logged but still returns
							// 1.
							if (Delete(ref rowColumnValues, ref map) == 1)
								return 1;

							toDoIssues.Add(new SaveJSONItemsIssue
							{
								DataMember = map.Name,
								RowToDo = iRowToDo,
								PKValues = FillPKValues(ref rowColumnValues, map.PKs),
								Issue = "row doesn't exist"
							});
						}

						return 1;

					//single field update
					case 3:

						if (ExecuteScalarSqlScript(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs)) > 0)
						{
							// Returns the names of payload keys with no matching column; an empty
							// result means every key can be written.
							var missingColumns = CheckColumnExistsForFieldUpdate(ref rowColumnValues, map.Columns.ToArray());
							if (string.IsNullOrEmpty(missingColumns))
							{
								// ToArray takes a snapshot first, because adding to the dictionary
								// while enumerating it would throw. Example: payload {id, price}
								// with a "price_ilou" column adds "price_ilou" with the current
								// ticks.
								foreach (var s in (rowColumnValues.Where(x => map.Columns.Any(y => y.Name == x.Key + "_ilou"))).Select(x => x.Key).ToArray())
								{
									rowColumnValues.Add(s + "_ilou", DateTime.UtcNow.Ticks);
								}

								return SingleFieldUpdate(ref rowColumnValues, ref map);
							}

							toDoIssues.Add(new SaveJSONItemsIssue
							{
								DataMember = map.Name,
								RowToDo = iRowToDo,
								PKValues = FillPKValues(ref rowColumnValues, map.PKs),
								Issue = "column/s " + missingColumns + " doesn't exist"
							});
							return 1;
						}

						toDoIssues.Add(new SaveJSONItemsIssue
						{
							DataMember = map.Name,
							RowToDo = iRowToDo,
							PKValues = FillPKValues(ref rowColumnValues, map.PKs),
							Issue = "row doesn't exist"
						});
						return 1;

					case 4:
						// Unlike case 3, the timestamps are added before the column check; the
						// "_ilou" keys are real columns, so they do not show up as missing.
						if (ExecuteScalarSqlScript(map.RowCountByPrimaryKeySql, FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs)) > 0)
						{
							// One timestamp is shared by every "_ilou" stamp and the queued
							// notification, so both carry the same time.
							var ilouDt = DateTime.UtcNow;
							foreach (var s in (rowColumnValues.Where(x => map.Columns.Any(y => y.Name == x.Key + "_ilou"))).Select(x => x.Key).ToArray())
							{
								rowColumnValues.Add(s + "_ilou", ilouDt.Ticks);
							}

							var missingColumns = CheckColumnExistsForFieldUpdate(ref rowColumnValues, map.Columns.ToArray());
							if (string.IsNullOrEmpty(missingColumns))
							{
								var res = SingleFieldUpdate(ref rowColumnValues, ref map);

								// A failed update returns at once, and no notification is queued.
								if (res != 1)
									return res;

								// The row id is read after the update, by primary key, for the
								// background notification.
								long rowId = ExecuteGetRowIdSqlScript(map.RowIdByPrimaryKeySql,
									FillValuesCheckRowExistsSqlScript(ref rowColumnValues, map.PKs));

								if (TableDataManager.TableInstanceIsListedForOnlineFieldUpdate(map.TechnicalCompanySuffix + map.VirtualTableName))
								{
									// Copied to a local because a ref parameter cannot be captured
									// inside a lambda.
									var columnValue = rowColumnValues;
									// Only columns sent in the payload count as dirty, primary
									// keys included, and "_ilou" stamp columns are left out.
									var dirtyColumns = map.Columns.Where(x => columnValue.Any(y => y.Key == x.Name) && !x.Name.Contains("_ilou")).Select(x => x.Name).ToList();
									// The notification runs later on the main background queue at
									// medium priority, after the lock has been released.
									TaskBackgroundSwitch.GetInstance(DatabaseType.Main).SaveProcessInQueue(
										() => TableDataManager.OnlineFieldRowUpdated(
											map.TechnicalCompanySuffix + map.VirtualTableName,
											rowId,
											dirtyColumns,
											ilouDt),
										PqMsgPriority.Medium);
								}

								return res;
							}

							toDoIssues.Add(new SaveJSONItemsIssue
							{
								DataMember = map.Name,
								RowToDo = iRowToDo,
								PKValues = FillPKValues(ref rowColumnValues, map.PKs),
								Issue = "column/s " + missingColumns + " doesn't exist"
							});
							return 1;
						}
						toDoIssues.Add(new SaveJSONItemsIssue
						{
							DataMember = map.Name,
							RowToDo = iRowToDo,
							PKValues = FillPKValues(ref rowColumnValues, map.PKs),
							Issue = "row doesn't exist"
						});
						return 1;

					// Unknown codes touch nothing in the database.
					default:
						return 0;
				}
			}
		}

		/// <summary>
		/// Universal update for one or many columns. The primary key has to be sent also. Can only be used for one row.
		/// </summary>
		public int SingleFieldUpdateWithLock(ref Dictionary<string, object> dictObj, ref TableMapping map)
		{
			// Takes the same lock as SaveJsonItem, so a field update cannot interleave with a JSON
			// save.
			lock (Locker)
			{
				return SingleFieldUpdate(ref dictObj, ref map);
			}
		}


		internal void CloseConnection()
		{
			Debugger.WriteLine("call DB closeConnection", Array.Empty<object>());
			lock (Locker)
			{
				// An already-closed connection returns without waiting for the queue.
				if (!ConnectionIsOpen)
					return;

				// If this throws, Dispose is skipped and the connection stays open.
				CheckOpenTasks();

				Dispose();
			}
		}

		/// <summary>
		/// Polls every 250 ms. numChecks is raised before each sleep and tested after it, so the
		/// loop breaks after 21 sleeps (about 5.25 s). It then throws if work is still queued or in
		/// progress.
		/// </summary>
		private void CheckOpenTasks()
		{
			int numChecks = 0;

			while (TaskBackgroundSwitch.GetInstance(DatabaseType.Main).CheckPriorityQueueIsEmpty == false)
			{
				numChecks++;
				Thread.Sleep(250);

				if (numChecks > 20)
					break;
			}

			if (!TaskBackgroundSwitch.GetInstance(DatabaseType.Main).CheckPriorityQueueIsEmpty
				|| TaskBackgroundSwitch.GetInstance(DatabaseType.Main).CheckPriorityQueueIsInProgress)
				throw new Exception(
					"There are unfinished open background processes, waiting for processing.  Please try again later.");
		}

		internal int GetUserDbVersion()
		{
			// Reads the integer that SQLite keeps in the database header under user_version.
			return ExecuteScalar<int>("PRAGMA user_version");
		}

		internal void ConvertBlobColumns(TableMapping tbl)
		{
			string technicalTableName;
			// Names containing "$" get the company suffix prefixed to form the stored table name.
			if (tbl.Name.Contains("$"))
			{
				technicalTableName = tbl.TechnicalCompanySuffix + tbl.VirtualTableName;
			}
			else
			{
				technicalTableName = tbl.VirtualTableName;
			}

			var dbTableLoaded = false;

			using (var updTbl = new BaseTable(technicalTableName))
			{
				dbTableLoaded = true;
				var blobColumnList = updTbl.GetColumns().Where(x => x.VirtualColumnType == VirtualColumnType.RichText)
					.Select(x => x);
				var pkColumnList = updTbl.GetColumns().Where(x => x.IsPk).Select(x => x);

				// Converts the first row, then each following row until Next returns 0; an empty
				// table converts nothing.
				if (updTbl.FindFirst())
				{
					// tbl.Name is the table name used in the generated UPDATE.
					ExtractToConvertValues(tbl.Name, blobColumnList, pkColumnList, updTbl);
					while (updTbl.Next(0) != 0)
					{
						ExtractToConvertValues(tbl.Name, blobColumnList, pkColumnList, updTbl);
					}
				}
			}
			
			if (!dbTableLoaded)
				throw new Exception("could not load table:" + tbl.VirtualTableName + " from internal mem for converting");

		}

		private void ExtractToConvertValues(string technicalTableName, IEnumerable<TableMapping.Column> blobColumnList, IEnumerable<TableMapping.Column> pkList, BaseTable updTbl)
		{
			try
			{
				// Non-key values go into the list first. UpdateRow binds parameters in list order,
				// so they must precede the key values.
				var val = blobColumnList
					.Select(item => new DbUpgradeValues
					{
						IsPK = false,
						Name = item.Name,
						Val = updTbl.GetValue(item.VirtualColumnName) is byte[] blobVal ? TryToConvert(blobVal) : null
					}).ToList();

				// Skips the row when every converted blob is null or empty, so unchanged rows
				// cause no write.
				if (val.Count(x => x.Val == null || ((byte[])x.Val).Length == 0) == val.Count)
					return;

				val.AddRange(from item in pkList
							 select new DbUpgradeValues
							 {
								 IsPK = true,
								 Name = item.Name,
								 Val = updTbl.GetValue(item.VirtualColumnName)
							 });

				var numRowsUpd = UpdateRow(technicalTableName, val);

				// The update must hit exactly one row; anything else aborts the conversion through
				// the catch below.
				if (numRowsUpd != 1)
					throw new Exception("could not update value for Table:" + technicalTableName);

			}
			catch (Exception e)
			{
				// Every failure is thrown again with the table name,
				// which stops the whole table conversion.
				throw new Exception(e.Message + ", Table:" + technicalTableName);
			}
		}

		private int UpdateRow(string techTable,
			IReadOnlyCollection<DbUpgradeValues> val)
		{
			// Example: a rich-text column "Text" and a key "Id" give update "T" set "Text" = ?
			// where "Id"= ?.
			var commandText = "update \"" + techTable + "\" set " + string.Join(",", val.Where(x => !x.IsPK)
			.Select(c => "\"" + c.Name + "\" = ? ").ToArray()) + " where " + string.Join(" AND ", val.Where(x => x.IsPK)
			.Select(c => "\"" + c.Name + "\"= ?").ToArray());

			// Placeholder order matches because non-key entries come before key entries in val.
			var obj = val.Select(item => item.Val).ToArray();
			return Execute(commandText, obj);

		}
		/// <summary>
		/// One column in a conversion update: key entries feed the WHERE clause, and the others
		/// feed SET.
		/// </summary>
		internal class DbUpgradeValues
		{
			public string Name { get; set; }
			public bool IsPK { get; set; }
			public object Val { get; set; }
		}

		private static byte[] TryToConvert(byte[] blobVal)
		{
			// The bytes are read back as UTF-8 text. Text that passes the base64 test is decoded,
			// and anything else is returned unchanged.
			var str = Encoding.UTF8.GetString(blobVal);
			return IsBase64String(str) ? Convert.FromBase64String(str) : blobVal;
		}


		private static bool IsBase64String(string s)
		{
			// Trims the text, then needs a length that is a multiple of 4 and only base64
			// characters with up to three trailing "=". A six-character string fails the length
			// test. An empty string passes and decodes to an empty array.
			s = s.Trim();
			return s.Length % 4 == 0 && Regex.IsMatch(s, "^[a-zA-Z0-9\\+/]*={0,3}$", RegexOptions.None);
		}
	}
}
