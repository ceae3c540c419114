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
		internal const int ComplianceDownload = 1, Prescription = 2;

		internal static int NewPatient()
		{
			return Random.Shared.Next(1, int.MaxValue);
		}

		internal static object Scalar(string sql)
		{
			using (MySqlConnection connection = new MySqlConnection(DALTransaction.ConnectionString))
			{
				connection.Open();
				object value = new MySqlCommand(sql, connection).ExecuteScalar();
				return value == DBNull.Value ? null : value;
			}
		}
	}
}
