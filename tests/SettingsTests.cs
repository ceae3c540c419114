/*
 * Checks per-company settings and the checks made on a server's database. Each company comes from
 * Db.NewCompany, between 100 and 32766, so it never meets company 1, which the example and the
 * order tests write to.
 */
using Encore.Exception;
using Encore.SqlServer;
using Obtedex.HL7.HL7Encore.DAL.SQLServer;
using Obtedex.HL7.HL7Encore.DataContainers;
using Xunit;

namespace Obtedex.HL7.HL7Encore.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SavedSettingsLoadBack()
		{
			HL7DataAccess data = new HL7DataAccess();
			int companyID = Db.NewCompany();
			// A company with no saved settings still gets an HL7Settings object, whose
			// ResultsTrigger is null.
			Assert.Null(data.GetHL7Settings(companyID).ResultsTrigger);

			Assert.True(data.SaveHL7Settings(companyID, new HL7Settings { HL7Enabled = true, ResultsTrigger = "Download", PollForComplianceData = true }));
			// The second save replaces the first, so PollForComplianceData reads back false.
			Assert.True(data.SaveHL7Settings(companyID, new HL7Settings { HL7Enabled = true, ResultsTrigger = "Prescription", OnlyActiveOrders = true, PollForPrescriptions = true }));

			HL7Settings read = data.GetHL7Settings(companyID);
			Assert.Equal((true, "Prescription", true, true, false), (read.HL7Enabled, read.ResultsTrigger, read.OnlyActiveOrders, read.PollForPrescriptions, read.PollForComplianceData));
		}

		[Fact]
		public void ServerWithHL7EncoreDatabaseIsValid()
		{
			HL7DataAccess data = new HL7DataAccess();
			string server;
			// The server name comes from a DALTransaction, so the checks reach the same server the
			// data layer connects to.
			using (DALTransaction encore = new DALTransaction(ConnectionType.AdminSqlClient))
			{
				server = encore.DBServer;
			}
			int enabled = Db.NewCompany(), disabled = Db.NewCompany();
			data.SaveHL7Settings(enabled, new HL7Settings { HL7Enabled = true });
			data.SaveHL7Settings(disabled, new HL7Settings { HL7Enabled = false });

			Assert.True(data.HasHL7SettingsTable(server));
			Assert.True(data.IsValidHL7EncoreDB(server, enabled));
			// The same server counts as a valid HL7 Encore database only for the company whose HL7
			// is enabled.
			Assert.False(data.IsValidHL7EncoreDB(server, disabled));
		}

		[Fact]
		public void ServerWithoutDatabaseIsNotValid()
		{
			HL7DataAccess data = new HL7DataAccess();
			// This socket path does not exist, so no server can be reached.
			string noDatabase = "/run/no-such-database.sock";

			Assert.False(data.HasHL7SettingsTable(noDatabase));
			// HasHL7SettingsTable answers false for an unreachable server, but IsValidHL7EncoreDB
			// raises a DataAccessException.
			Assert.Throws<DataAccessException>(() => data.IsValidHL7EncoreDB(noDatabase, 1));
		}
	}
}
