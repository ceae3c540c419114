// Stand-in for Encore Pro's data framework (Encore.SqlServer), which can't be had here: each command runs
// as a stored procedure of the stand-in Encore database (stubs/mariadb) through MySqlConnector.
using System;
using System.Data;
using Encore.SqlServer.Contract;
using MySqlConnector;

namespace Encore.SqlServer.Contract
{
	public interface ISqlCommandWrapper : IDisposable
	{
		void AddInParameter(string name, SqlDbType type, object value);
		void AddOutParameter(string name, SqlDbType type);
		void AddOutParameter(string name, SqlDbType type, int size);
		object GetParameterValue(string name);
	}
}

namespace Encore.SqlServer
{
	public enum ConnectionType
	{
		SqlClient,
		AdminSqlClient
	}

	public abstract class DALBase
	{
		protected DALBase()
		{
			DBEncore = new DALTransaction(ConnectionType.SqlClient);
		}

		/// <summary>
		/// The acting user.
		/// </summary>
		public string Username { get; set; }

		protected DALTransaction DBEncore { get; }
	}

	/// <summary>
	/// One connection, opened when first needed and closed by Disconnect or Dispose.
	/// </summary>
	public class DALTransaction : IDisposable
	{
		/// <summary>
		/// The one setting of the connection: ENCORE_CONNECTION, else this machine's stand-in database.
		/// </summary>
		internal static string ConnectionString
		{
			get { return Environment.GetEnvironmentVariable("ENCORE_CONNECTION") ?? "Server=localhost;Database=encore;User ID=encore;Password=encore"; }
		}

		private readonly MySqlConnectionStringBuilder settings = new MySqlConnectionStringBuilder(ConnectionString);
		private MySqlConnection connection;
		private MySqlTransaction transaction;

		/// <summary>
		/// The stand-in has one database login, so every connection type uses it.
		/// </summary>
		public DALTransaction(ConnectionType connectionType)
		{
		}

		public string DBServer
		{
			get { return settings.Server; }
			set { settings.Server = value; }
		}

		public ISqlCommandWrapper CreateCommand(string procedureName)
		{
			return new SqlCommandWrapper(new MySqlCommand(procedureName) { CommandType = CommandType.StoredProcedure });
		}

		public int ExecuteNonQuery(ISqlCommandWrapper command)
		{
			return Prepare(command).ExecuteNonQuery();
		}

		public object ExecuteScalar(ISqlCommandWrapper command)
		{
			return Prepare(command).ExecuteScalar();
		}

		public IDataReader GetDataReader(ISqlCommandWrapper command)
		{
			return Prepare(command).ExecuteReader();
		}

		public DataTable GetDataTable(ISqlCommandWrapper command)
		{
			DataTable table = new DataTable();
			using (IDataReader reader = GetDataReader(command))
			{
				table.Load(reader);
			}
			return table;
		}

		public void BeginTransaction()
		{
			transaction = Open().BeginTransaction();
		}

		public void CommitTransaction()
		{
			transaction.Commit();
			transaction = null;
		}

		public void RollbackTransaction()
		{
			if (transaction != null)
			{
				transaction.Rollback();
				transaction = null;
			}
		}

		public void Disconnect()
		{
			if (connection != null)
			{
				connection.Dispose();
				connection = null;
				transaction = null;
			}
		}

		public void Dispose()
		{
			Disconnect();
		}

		private MySqlConnection Open()
		{
			if (connection == null)
			{
				MySqlConnection opening = new MySqlConnection(settings.ConnectionString);
				opening.Open();
				connection = opening;
			}
			return connection;
		}

		private MySqlCommand Prepare(ISqlCommandWrapper command)
		{
			MySqlCommand mySqlCommand = ((SqlCommandWrapper)command).Command;
			mySqlCommand.Connection = Open();
			mySqlCommand.Transaction = transaction;
			return mySqlCommand;
		}
	}

	internal class SqlCommandWrapper : ISqlCommandWrapper
	{
		internal SqlCommandWrapper(MySqlCommand command)
		{
			Command = command;
		}

		internal MySqlCommand Command { get; }

		// The stand-in's procedures declare the types of their parameters, so the SQL Server type is not passed on.
		public void AddInParameter(string name, SqlDbType type, object value)
		{
			Command.Parameters.AddWithValue(name, value);
		}

		public void AddOutParameter(string name, SqlDbType type)
		{
			Command.Parameters.Add(new MySqlParameter { ParameterName = name, Direction = ParameterDirection.Output });
		}

		public void AddOutParameter(string name, SqlDbType type, int size)
		{
			AddOutParameter(name, type);
		}

		/// <summary>
		/// Finds the parameter by its name with or without "@".
		/// </summary>
		public object GetParameterValue(string name)
		{
			return Command.Parameters[name].Value;
		}

		public void Dispose()
		{
			Command.Dispose();
		}
	}
}
