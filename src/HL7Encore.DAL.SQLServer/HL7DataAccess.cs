/*
 * Provides the SQL Server data access for HL7 order interactions, company HL7 settings, office and
 * clinician lists, and creation of user accounts. Nearly every public method runs one named stored
 * procedure through the inherited DBEncore connection. Each fills in parameters, executes, reads
 * back a scalar, an output parameter, a table or a reader, and rewraps the failure as a
 * DataAccessException. Orders and their send status are keyed by interaction ID. The methods that
 * stream a reader through DBEncore disconnect it in a finally block. CreateUserPerson wraps the
 * user insert and its role inserts in one DBEncore transaction, and two server checks open their
 * own admin connection to a given server address.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.Exception;
using Encore.SqlServer;
using Encore.SqlServer.Contract;
using Encore.Utilities;
using Obtedex.HL7.HL7Encore.DataContainers;
using Encore.DataContainers.People;
using System.Security.Cryptography;

namespace Obtedex.HL7.HL7Encore.DAL.SQLServer
{
	public class HL7DataAccess : DALBase, Interface.IHL7DataAccess
	{
		#region Constructors

		public HL7DataAccess()
			: base()
		{
		}

		#endregion

		/// <summary>
		/// Sends all five values straight to UpdateHL7OrderForPrescription. Unlike
		/// CreateNewProcedureOrder, a zero device or unit mode ID is sent as 0 rather than NULL,
		/// and both go as Int rather than SmallInt.
		/// </summary>
		public void UpdatedOrderDeviceAndMode(int orderID, int deviceID, int unitModeID, int companyID, string userName)
		{
			try
			{
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("UpdateHL7OrderForPrescription"))
				{
					command.AddInParameter("@OrderID", SqlDbType.Int, orderID);
					command.AddInParameter("@DeviceID", SqlDbType.Int, deviceID);
					command.AddInParameter("@UnitModeID", SqlDbType.Int, unitModeID);
					command.AddInParameter("@CompanyID", SqlDbType.Int, companyID);
					command.AddInParameter("@UserName", SqlDbType.NVarChar, userName);

					DBEncore.ExecuteNonQuery(command);
				}
			}
			catch (System.Exception ex)
			{
				// Only the order ID goes into the message; the underlying exception travels as the
				// inner exception.
				throw new DataAccessException("Error updating HL7 Order, orderID = " + orderID.ToString(), ex);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="order"></param>
		/// <param name="patientID"></param>
		/// <param name="companyId"></param>
		/// <param name="userName"></param>
		/// <returns></returns>
		public int CreateNewProcedureOrder(HL7Order order, int patientID, int companyId, string userName)
		{
			int interactionID = -1;

			try
			{
				// One stored procedure call creates the order together with its interaction. The
				// new InteractionID comes back through an output parameter and is returned.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("CreateNewProcedureOrder"))
				{
				    command.AddInParameter("@Username", SqlDbType.NVarChar, userName);
				    command.AddInParameter("@CompanyID", SqlDbType.SmallInt, companyId);
				    command.AddInParameter("@PatientID", SqlDbType.Int, patientID);
				    // CreatedBy and InteractionGUID are sent as NULL, so the stored procedure
				    // decides how to fill them.
				    command.AddInParameter("@CreatedBy", SqlDbType.Int, DBNull.Value);
				    command.AddInParameter("@InteractionGUID", SqlDbType.UniqueIdentifier, DBNull.Value);
				    // Both timestamps come from separate DateTime.Now calls in local server time,
				    // so they can differ by a few ticks.
				    command.AddInParameter("@LastUpdateTime", SqlDbType.DateTime, DateTime.Now);
				    command.AddInParameter("@InteractionTime", SqlDbType.DateTime, DateTime.Now);
				    command.AddInParameter("@OrderNumber", SqlDbType.NVarChar, order.OrderNumber);
                    // A DeviceID of 0 counts as "no device" and is stored as NULL. For example,
                    // DeviceID 0 sends NULL, while DeviceID 7 sends 7. UnitModeID below follows
                    // the same rule.
                    if (order.DeviceID == 0)
                        command.AddInParameter("@DeviceID", SqlDbType.SmallInt, DBNull.Value);
                    else
                        command.AddInParameter("@DeviceID", SqlDbType.SmallInt, order.DeviceID);
                    if (order.UnitModeID == 0)
                        command.AddInParameter("@UnitModeID", SqlDbType.SmallInt, DBNull.Value);
                    else
                        command.AddInParameter("@UnitModeID", SqlDbType.SmallInt, order.UnitModeID);
				    command.AddInParameter("@TransactionTime", SqlDbType.DateTime, order.TransactionTime);
				    command.AddInParameter("@EffectiveTime", SqlDbType.DateTime, order.EffectiveTime);
				    command.AddInParameter("@PatientClass", SqlDbType.NVarChar, order.PatientClass);
				    command.AddInParameter("@Location", SqlDbType.NVarChar, order.Location);
                    // UnitModeGroupID gets no zero-to-NULL mapping, so a 0 is sent as 0.
                    command.AddInParameter("@UnitModeGroupID", SqlDbType.Int, order.UnitModeGroupID);
				    command.AddOutParameter("@InteractionID", SqlDbType.Int);

					DBEncore.ExecuteNonQuery(command);

					// The output value passes through GetSafeInt, so the return is whatever that
					// helper produces from the value the procedure left in @InteractionID.
					interactionID = Utility.GetSafeInt(command.GetParameterValue("InteractionID"));
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not create hl7 order", ex);
			}

			return interactionID;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="interactionID"></param>
		public void CancelProcedureOrder(int interactionID)
		{
			try
			{
				// Cancels by interaction ID alone; nothing is read back, so the caller cannot tell
				// from this method whether any row changed.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("CancelProcedureOrder"))
				{
					command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);

					DBEncore.ExecuteNonQuery(command);
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not cancel order " + interactionID.ToString(), ex);
			}
		}

		/// <summary>
		/// Used to retrieve the active order based on patient id.
		/// </summary>
		/// <param name="patientID"></param>
		/// <returns></returns>
		public int GetActiveOrder(int patientID)
		{
			int interactionID = -1;
			try
			{
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetActiveOrderByPatientID"))
				{
					command.AddInParameter("@PatientID", SqlDbType.Int, patientID);

					// ExecuteScalar yields the first column of the first row. When the patient has
					// no active order, the result is whatever GetSafeInt makes of a missing value,
					// not an exception.
					interactionID = Utility.GetSafeInt(DBEncore.ExecuteScalar(command));
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not get the active order.", ex);
			}

			return interactionID;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="patientID"></param>
		/// <param name="companyId"></param>
		/// <param name="userName"></param>
		/// <returns></returns>
		public int InsertOrderInteraction(int patientID, int companyId, string userName)
		{
			int interactionID = -1;

			try
			{
				// Creates a bare interaction typed InteractionTypes.HL7Order with no order fields,
				// unlike CreateNewProcedureOrder. Only the integer InteractionID is read back and
				// returned.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("InsertInteraction"))
				{
					command.AddInParameter("@Username", SqlDbType.NVarChar, userName);
					command.AddInParameter("@CompanyID", SqlDbType.SmallInt, companyId);
					command.AddInParameter("@InteractionTypeID", SqlDbType.SmallInt, InteractionTypes.HL7Order);
					command.AddInParameter("@PatientID", SqlDbType.Int, patientID);
					command.AddInParameter("@CreatedBy", SqlDbType.Int, DBNull.Value);
					command.AddInParameter("@InteractionGUID", SqlDbType.UniqueIdentifier, DBNull.Value);
					command.AddInParameter("@LastUpdateTime", SqlDbType.DateTime, DateTime.Now);
					command.AddInParameter("@InteractionTime", SqlDbType.DateTime, DateTime.Now);
					command.AddOutParameter("@InteractionID", SqlDbType.Int);
					command.AddOutParameter("@InteractionGUIDout", SqlDbType.UniqueIdentifier);

					DBEncore.ExecuteNonQuery(command);

					interactionID = Utility.GetSafeInt(command.GetParameterValue("InteractionID"));
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not insert interaction", ex);
			}

			return interactionID;
		}

		public HL7Order GetOrder(int interactionID)
		{
			HL7Order order = null;

			try
			{
				// Only SystemException and its subclasses are caught below, so any other exception
				// type from this block propagates without being rewrapped.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetOrderByInteractionID"))
				{
					command.AddInParameter("@InteractionID", System.Data.SqlDbType.Int, interactionID);
					using (DataTable dataTable = DBEncore.GetDataTable(command))
					{
						// Zero rows leave order as null, so callers must handle a null result.
						// When several rows come back, only the first is mapped.
						if (dataTable.Rows.Count > 0)
						{
							DataRow dataRow = dataTable.Rows[0];
							order = HL7OrderFromDataReader(dataRow);
						}
					}
				}
			}
			catch (SystemException ex)
			{
				throw new DataAccessException("Unable to retrieve information for order" + interactionID, ex);
			}

			return order;
		}

		public IList<int> GetAllPendingDownloadInteractions()
		{
			IList<int> interactionIDs = new List<int>();

			try
			{
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetAllPendingDownloadInteractions"))
				{
					// The reader is disposed at the end of the using block, and the finally below
					// then disconnects DBEncore on both the success and the failure path.
					using (IDataReader reader = DBEncore.GetDataReader(command))
					{
						while (reader.Read())
						{
                            // Rows are added in the order the procedure returns them. No rows
                            // gives an empty list, never null.
                            interactionIDs.Add(Utility.GetSafeInt(reader["InteractionID"]));
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not retrieve pending interactions", ex);
			}
			finally
			{
				// Runs after the catch has rethrown too, so the connection is released even when
				// the read fails.
				DBEncore.Disconnect();
			}

			return interactionIDs;
		}

        public IList<int> GetAllPendingPrescriptionInteractions()
        {
            IList<int> interactionIDs = new List<int>();

            try
            {
                // Same pattern as GetAllPendingDownloadInteractions, but against the prescription
                // procedure. The error message is identical, so the inner exception is what tells
                // the two apart.
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetAllPendingPrescriptionInteractions"))
                {
                    using (IDataReader reader = DBEncore.GetDataReader(command))
                    {
                        while (reader.Read())
                        {
                            interactionIDs.Add(Utility.GetSafeInt(reader["InteractionID"]));
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not retrieve pending interactions", ex);
            }
            finally
            {
                DBEncore.Disconnect();
            }

            return interactionIDs;
        }
		
        /// <summary>
		/// Marks the interaction as sent.
		/// </summary>
		/// <param name="interactionID"></param>
		public void MarkInteractionAsSent(int interactionID)
		{
			try
			{
				// Moves the interaction out of the pending state that MarkInteractionAsPending
				// sets and that the pending lists read.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("MarkInteractionAsSent"))
				{
					command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);

					DBEncore.ExecuteNonQuery(command);
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not mark interaction as sent " + interactionID.ToString(), ex);
			}
		}
		
		/// <summary>
		/// Marks the interaction as pending. This means Encore has data to send to HL7.
		/// </summary>
		/// <param name="interactionID"></param>
		public void MarkInteractionAsPending(int interactionID)
		{
			try
			{
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("MarkInteractionAsPending"))
				{
					command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);

					DBEncore.ExecuteNonQuery(command);
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not mark interaction as pending " + interactionID.ToString(), ex);
			}
		}

		/// <summary>
		/// Marks an interaction as failed and gives the reason for the failure in it.
		/// </summary>
		/// <param name="interactionID"></param>
		/// <param name="reason"></param>
		public void MarkInteractionAsFailed(int interactionID, string reason)
		{
			try
			{
				// Failure is recorded through InsertHL7Failure, with the reason text passed
				// unchanged as NVarChar.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("InsertHL7Failure"))
				{
					command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);
					command.AddInParameter("@FailureReason", SqlDbType.NVarChar, reason);

					DBEncore.ExecuteNonQuery(command);
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not mark interaction as failed " + interactionID, ex);
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="interactionID"></param>
        /// <returns></returns>
        public int GetOrderInteractionFromInteraction(int interactionID)
        {
            int orderInteractionID = -1;

            try
            {
                // Maps an interaction to its order interaction through a scalar result, so a
                // missing match yields GetSafeInt's value for an empty result.
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetOrderInteractionFromInteraction"))
                {
                    command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);

                    orderInteractionID = Utility.GetSafeInt(DBEncore.ExecuteScalar(command));
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not retrieve order interaction", ex);
            }

            return orderInteractionID;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="interactionID"></param>
        /// <returns></returns>
        public int GetPatientIDFromInteractionID(int interactionID)
        {
            int patientID = -1;

            try
            {
                // Unlike the scalar lookups around it, this reads the patient ID from the
                // @PatientID output parameter after ExecuteNonQuery.
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetPatientIDByInteraction"))
                {
                    command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);
                    command.AddOutParameter("@PatientID", SqlDbType.Int);

                    DBEncore.ExecuteNonQuery(command);

                    patientID = Utility.GetSafeInt(command.GetParameterValue("PatientID"));
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not retrieve patient", ex);
            }

            return patientID;
        }

        /// <summary>
        /// Gets the prescription ID for the active order, pending or sent.
        /// </summary>
        /// <param name="patientID"></param>
        /// <returns></returns>
        public int GetPrescriptionForActiveOrder(int patientID)
        {
            int prescriptionID = -1;
			try
			{
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetPrescriptionForActiveOrderByPatientID"))
				{
					command.AddInParameter("@PatientID", SqlDbType.Int, patientID);

					// Follows the same scalar pattern as GetActiveOrder. A patient without an
					// active order gets GetSafeInt's value for an empty result, not an exception.
					prescriptionID = Utility.GetSafeInt(DBEncore.ExecuteScalar(command));
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Could not retrieve prescription", ex);
			}

			return prescriptionID;
        }

        public bool SaveHL7Settings(int companyId, HL7Settings settings)
        {
            // A null settings object fails on the first property read inside the try, so it
            // surfaces as a DataAccessException.
            bool success = false;

            try
            {
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("SaveHL7Settings"))
                {
                    // CompanyID is sent as SmallInt here, while GetHL7Settings and
                    // IsValidHL7EncoreDB send it as Int.
                    command.AddInParameter("@CompanyID", SqlDbType.SmallInt, companyId);
                    command.AddInParameter("@HL7Enabled", SqlDbType.Bit, settings.HL7Enabled);
                    command.AddInParameter("@ResultsTrigger", SqlDbType.NVarChar, settings.ResultsTrigger);
                    command.AddInParameter("@OnlyActiveOrders", SqlDbType.Bit, settings.OnlyActiveOrders);
                    command.AddInParameter("@PollForPrescriptions", SqlDbType.Bit, settings.PollForPrescriptions);
                    command.AddInParameter("@PollForComplianceData", SqlDbType.Bit, settings.PollForComplianceData);
                    // @Success is a one-byte output that the procedure sets. The method returns
                    // its value converted through GetSafeBoolean, not whether the call completed.
                    command.AddOutParameter("@Success", SqlDbType.TinyInt, 1);

                    DBEncore.ExecuteNonQuery(command);

                    success = Utility.GetSafeBoolean(command.GetParameterValue("@Success"));
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not save the HL7 settings.", ex);
            }

            return success;
        }

		/// <summary>
		/// Maps one result row to an HL7Order. A null row returns null, and every column passes
		/// through a GetSafe helper so database NULLs become that helper's default.
		/// </summary>
		private HL7Order HL7OrderFromDataReader(DataRow dr)
		{
			HL7Order order = null;

			if (dr != null)
			{
				try
				{
					order = new HL7Order();
					// A missing column makes the DataRow indexer throw ArgumentException, a
					// SystemException, which the catch below rewraps.
					order.Active = Utility.GetSafeBoolean(dr["Active"]);
					order.DeviceID = Utility.GetSafeInt(dr["DeviceID"]);
					order.EffectiveTime = Utility.GetSafeDateTime(dr["EffectiveTime"]);
					order.InteractionID = Utility.GetSafeInt(dr["InteractionID"]);
					order.Location = Utility.GetSafeString(dr["Location"]);
					order.OrderNumber = Utility.GetSafeString(dr["OrderNumber"]);
					order.PatientClass = Utility.GetSafeString(dr["PatientClass"]);
					order.TransactionTime = Utility.GetSafeDateTime(dr["TransactionTime"]);
					order.UnitModeGroupID = Utility.GetSafeInt(dr["UnitModeGroupID"]);
					order.UnitModeID = Utility.GetSafeInt(dr["UnitModeID"]);
				}
				catch (SystemException ex)
				{
					throw new DataAccessException("Unable to populate person data", ex);
				}
			}

			return order;
		}

        public Dictionary<int, string> GetAllOffices(int companyId, string userName)
        {
            Dictionary<int, string> offices = new Dictionary<int, string>();

            try
            {
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetAllOffices"))
                {
                    command.AddInParameter("@Username", SqlDbType.NVarChar, userName);
                    command.AddInParameter("@CompanyID", SqlDbType.SmallInt, companyId);

                    // The reader is streamed row by row into the dictionary, and the finally block
                    // disconnects DBEncore afterwards.
                    using (IDataReader reader = DBEncore.GetDataReader(command))
                    {
                        while (reader.Read())
                        {
                            int officeID = Utility.GetSafeInt(reader["OfficeID"]);
                            string office = Utility.GetSafeString(reader["OfficeName"]);

                            // Dictionary.Add throws ArgumentException on a repeated OfficeID. That
                            // aborts the whole call as a DataAccessException instead of returning
                            // partial results.
                            offices.Add(officeID, office);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not get all the offices.", ex);
            }
            finally
            {
                DBEncore.Disconnect();
            }

            return offices;
        }

        public Dictionary<int, string> GetAllClinicians(int companyId, string userName)
        {
            Dictionary<int, string> clinicians = new Dictionary<int, string>();

            try
            {
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetClinicians"))
                {
                    // Only the acting user's name is sent to GetClinicians.
                    command.AddInParameter("@Username", SqlDbType.NVarChar, userName);

                    using (IDataReader reader = DBEncore.GetDataReader(command))
                    {
                        while (reader.Read())
                        {
                            int clinicianID = Utility.GetSafeInt(reader["ClinicianID"]);
                            string firstName = Utility.GetSafeString(reader["FirstName"]);
                            string lastName = Utility.GetSafeString(reader["LastName"]);
                            // The display name is built by GetFullName from the template, which
                            // places the last name before the first name with a comma between
                            // them.
                            string clinician = Utility.GetFullName(firstName, lastName, "%LastName%, %FirstName%");

                            // A repeated ClinicianID makes Add throw, and the catch turns that
                            // into a DataAccessException for the whole list.
                            clinicians.Add(clinicianID, clinician);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not get all the clinicians.", ex);
            }
            finally
            {
                DBEncore.Disconnect();
            }

            return clinicians;
        }

        public bool IsValidHL7EncoreDB(string serverAddress, int companyID)
        {
            bool hl7SettingsExist = false;

            try
            {
                // Opens a separate admin-type connection aimed at serverAddress instead of
                // DBEncore, so the check runs against whichever server the caller names. Disposing
                // it at the end of the using block releases that connection.
                using (DALTransaction encore = new DALTransaction(ConnectionType.AdminSqlClient))
                {
                    encore.DBServer = serverAddress;

                    using (ISqlCommandWrapper command = encore.CreateCommand("GetHL7Settings"))
                    {
                        command.AddInParameter("@CompanyID", SqlDbType.Int, companyID);

                        using (IDataReader reader = encore.GetDataReader(command))
                        {
                            // The result comes from the HL7Enabled value of the last row read. No
                            // rows leaves it false, so true needs at least one row whose
                            // HL7Enabled is set.
                            while (reader.Read())
                                hl7SettingsExist = Utility.GetSafeBoolean(reader["HL7Enabled"]);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not determine if the server is has a valid HL7 Encore Pro db attached.", ex);
            }

            return hl7SettingsExist;
        }

		public bool HasHL7SettingsTable(string serverAddress)
		{
			bool hasHl7SettingsTable = false;

			try
			{
				// Uses the same separate admin connection to serverAddress as IsValidHL7EncoreDB.
				using (DALTransaction encore = new DALTransaction(ConnectionType.AdminSqlClient))
				{
					encore.DBServer = serverAddress;

					using (ISqlCommandWrapper command = encore.CreateCommand("DatabaseTableExists"))
					{
						command.AddInParameter("@tableName", SqlDbType.NVarChar, "HL7Settings");
						command.AddOutParameter("@databaseTableExists", SqlDbType.Int);

						encore.ExecuteNonQuery(command);

						// The procedure reports through an Int output, which is converted to bool
						// by GetSafeBoolean.
						hasHl7SettingsTable = Utility.GetSafeBoolean(command.GetParameterValue("@databaseTableExists"));
					}
				}
			}
			catch(System.Exception)
			{
			}

			return hasHl7SettingsTable;
		}

        public HL7Settings GetHL7Settings(int CompanyID)
        {
            // Starts from a fresh HL7Settings, so a company with no settings row gets the object's
            // default values rather than null.
            HL7Settings settings = new HL7Settings();

            try
            {
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetHL7Settings"))
                {
                    command.AddInParameter("@CompanyID", SqlDbType.Int, CompanyID);

                    using (DataTable dataTable = DBEncore.GetDataTable(command))
                    {
                        // Each row overwrites the previous one, so with several rows the last
                        // row's values are returned.
                        foreach (DataRow row in dataTable.Rows)
                        {
                            settings.HL7Enabled = Utility.GetSafeBoolean(row["HL7Enabled"]);
                            settings.OnlyActiveOrders = Utility.GetSafeBoolean(row["OnlyActiveOrders"]);
                            settings.ResultsTrigger = Utility.GetSafeString(row["ResultsTrigger"]);
                            settings.PollForComplianceData = Utility.GetSafeBoolean(row["PollForComplianceData"]);
                            settings.PollForPrescriptions = Utility.GetSafeBoolean(row["PollForPrescriptions"]);

                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Could not get the company HL7 settings.", ex);
            }

            return settings;
        }

		/// <summary>
		/// Deletes pending prescription interactions.
		/// </summary>
		/// <param name="patientID"></param>
		public void DeletePendingPrescriptionInteractions(int patientID)
		{
			try
			{
				using (ISqlCommandWrapper cmd = this.DBEncore.CreateCommand("DeletePendingPrescriptionInteractions"))
				{
					// Deletion is scoped by patient, not by interaction, so every pending
					// prescription interaction of that patient goes.
					cmd.AddInParameter("@patientID", SqlDbType.Int, patientID);

					this.DBEncore.ExecuteNonQuery(cmd);
				}
			}
			catch (System.Exception ex)
			{
				throw new DataAccessException("Error clearing pending prescription interactions.", ex);
			}
		}
        
        /// <summary>
		/// 
        /// </summary>
        /// <param name="interactionID"></param>
        /// <returns></returns>
        public bool IsInteractionPending(int interactionID)
        {
			bool pending = false;

            try
            {
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("IsHL7PendingByInteractionID"))
                {
                    command.AddInParameter("@InteractionID", SqlDbType.Int, interactionID);
                    command.AddOutParameter("@Pending", SqlDbType.Int, 4);

                    DBEncore.ExecuteNonQuery(command);

					// Only an exact value of 1 counts as pending. Any other value, such as 0 or 2,
					// returns false.
					pending = Utility.GetSafeInt(command.GetParameterValue("@Pending")) == 1;
                }
            }
            catch (System.Exception ex)
            {
                throw new DataAccessException("Error determining if interaction is pending.", ex);
            }

			return pending;
        }

        public bool DoesHL7ServiceUserExist(string HL7ServiceUserName)
        {
			bool encoreUserExists = false;

			try
			{
				// Looks the name up through GetUserIdByName. Both outputs are declared, but only
				// @UserID decides the result.
				using (ISqlCommandWrapper command = DBEncore.CreateCommand("GetUserIdByName"))
				{
					command.AddInParameter("@name", SqlDbType.NVarChar, HL7ServiceUserName);
					command.AddOutParameter("@UserID", SqlDbType.Int, 4);
					command.AddOutParameter("@CompanyID", SqlDbType.Int, 4);

					DBEncore.ExecuteNonQuery(command);

					// A user counts as existing only when the returned ID is positive, so a 0 or a
					// negative ID means not found.
					encoreUserExists = Utility.GetSafeInt(command.GetParameterValue("@UserID")) > 0;
				}
			}
            catch (System.Exception ex)
            {
                throw new DataAccessException("Error determining if the HL7 Service user exists.", ex);
            }

			return encoreUserExists;
        }

        public bool CreateUserPerson(UserPersonProfile profile, int pwdExpirationOffset, int companyID)
        {
            bool userCreated = false;

            try
            {
                // Create the password hash
                byte[] pwd;
                // The password's ASCII bytes are hashed to a 20-byte SHA-1 digest before any
                // transaction starts, and the digest is sent below as Binary.
                using (SHA1 hashTool = SHA1.Create())
                {
                    pwd = hashTool.ComputeHash(System.Text.Encoding.ASCII.GetBytes(profile.Password));
                }

                // Start our transaction
                this.DBEncore.BeginTransaction();
                // From here on, every command runs on DBEncore inside the transaction just begun,
                // so the user insert and the later role inserts commit or roll back together.
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("InsertUserFromProfile"))
                {
                    // @Username is the acting user from the base class, while @NewUsername is the
                    // login being created from the profile.
                    command.AddInParameter("@Username", SqlDbType.NVarChar, this.Username);
                    command.AddInParameter("@NewUsername", SqlDbType.NVarChar, profile.Username);
                    command.AddInParameter("@password", SqlDbType.Binary, pwd);
                    command.AddInParameter("@FirstName", SqlDbType.NVarChar, profile.WhoAmI.FirstName);
                    command.AddInParameter("@LastName", SqlDbType.NVarChar, profile.WhoAmI.LastName);
                    command.AddInParameter("@Title", SqlDbType.NVarChar, profile.WhoAmI.Title);
                    command.AddInParameter("@Email", SqlDbType.NVarChar, profile.WhoAmI.ContactMethods.GetValue(ContactMethodTypes.email));
                    command.AddInParameter("@OfficeID", SqlDbType.Int, profile.WhoAmI.PersonsOffice.Id);
                    command.AddInParameter("@Deleted", SqlDbType.Bit, profile.Status == UserStatus.Deleted);
                    command.AddInParameter("@Locked", SqlDbType.Bit, profile.Locked);
                    command.AddInParameter("@companyID", SqlDbType.Int, companyID);
                    command.AddOutParameter("@userExists", SqlDbType.TinyInt, 1);

                    // This is to return the created person id
                    command.AddOutParameter("@PersonID", SqlDbType.Int, 4);

                    DBEncore.ExecuteNonQuery(command);

                    // See if the username exists
                    userCreated = (Utility.GetSafeInt(command.GetParameterValue("userExists")) == 0);

                    // The returned PersonID is written into the profile even when the user already
                    // existed, so callers should check the return value before trusting that ID.
                    profile.WhoAmI.Id = Utility.GetSafeInt(command.GetParameterValue("PersonID"));
                }

                // If user didn't exist then set their roles.
                if (userCreated)
                {
                    // Roles are added before the commit. A failing role insert therefore throws
                    // into the catch, which rolls back the user insert as well.
                    SetPersonRoles(profile);
                    this.DBEncore.CommitTransaction();
                }
                else this.DBEncore.RollbackTransaction();

            }
            catch (System.Exception ex)
            {
                // The rollback runs before the rethrow, so a failure at any step leaves neither
                // the user nor any of their roles committed.
                this.DBEncore.RollbackTransaction();
                throw new DataAccessException("Could not create user " + profile.Username, ex);
            }

            return userCreated;
        }

        private void SetPersonRoles(UserPersonProfile userPerson)
        {
            // Each role is inserted with its own command in list order. An empty role list adds
            // nothing, and the user is still committed.
            IList<EncorePersonRole> roles = userPerson.WhoAmI.Roles;

            // Iterate over all the roles in the people object
            foreach (EncorePersonRole role in roles)
            {
                AddPersonToRole(role);
            }
        }

        // -----------------------------------------------------------------------
        // Adds person to the passed in role.
        // -----------------------------------------------------------------------
        private void AddPersonToRole(EncorePersonRole role)
        {
            try
            {
                // This runs on DBEncore inside the transaction that CreateUserPerson opened, so it
                // must not commit or disconnect on its own.
                using (ISqlCommandWrapper command = DBEncore.CreateCommand("AddPersonToRole"))
                {
                    command.AddInParameter("@Username", SqlDbType.NVarChar, this.Username);
                    // The person ID comes from role.AssociatedPerson, not from the PersonID that
                    // CreateUserPerson read back into the profile.
                    command.AddInParameter("@PersonID", SqlDbType.Int, role.AssociatedPerson.Id);
                    // The role type is converted by
                    // DAToEncoreUserRoleMappingUtility.mapEAtoDAUserRoles before being sent as an
                    // Int role ID.
                    command.AddInParameter("@roleId", SqlDbType.Int, DAToEncoreUserRoleMappingUtility.mapEAtoDAUserRoles(role.RoleType));

                    DBEncore.ExecuteNonQuery(command);
                }
            }
            catch (System.Exception ex)
            {
                // The message names both the person ID and the role type, so the failing role can
                // be identified after CreateUserPerson rolls everything back.
                string err = string.Format("Could not add person {0} to role {1}", role.AssociatedPerson.Id, role.RoleType.ToString());

                throw new DataAccessException(err, ex);
            }
        }
    }
}
