using System;
using Encore.SqlServer;
using MySqlConnector;

namespace Obtedex.HL7.HL7Encore.Tests
{
	/// <summary>
	/// The rows that Encore itself makes, written straight into the stand-in database.
	/// </summary>
	internal static class Db
	{
		/// <summary>
		/// InteractionTypeID values of the two kinds Encore makes.
		/// </summary>
		internal const int ComplianceDownload = 1, Prescription = 2;

		internal static int NewPatient()
		{
			// Random IDs keep each test's patients apart from rows left by other tests and runs.
			return Random.Shared.Next(1, int.MaxValue);
		}

		internal static int NewCompany()
		{
			// Starts at 100 to stay clear of company 1, which other tests and Program use.
			return Random.Shared.Next(100, short.MaxValue);
		}

		/// <summary>
		/// An interaction of the given type, as Encore makes it.
		/// </summary>
		internal static int NewInteraction(int patientID, int interactionTypeID)
		{
			return Convert.ToInt32(Scalar("INSERT INTO Interactions (InteractionTypeID, PatientID, CompanyID, InteractionGUID, LastUpdateTime, InteractionTime) VALUES ("
				+ interactionTypeID + ", " + patientID + ", 1, UUID(), NOW(), NOW()) RETURNING InteractionID"));
		}

		internal static object Scalar(string sql)
		{
			using (MySqlConnection connection = new MySqlConnection(DALTransaction.ConnectionString))
			{
				connection.Open();
				using (MySqlCommand command = new MySqlCommand(sql, connection))
				{
					object value = command.ExecuteScalar();
					// DBNull becomes null so tests can use Assert.Null on a NULL column.
					return value == DBNull.Value ? null : value;
				}
			}
		}
	}
}
