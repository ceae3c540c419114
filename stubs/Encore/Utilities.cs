// Stand-in for Encore Pro's utilities (Encore.Utilities), which can't be had here.
using System;
using Encore.DataContainers;

namespace Encore.Utilities
{
	/// <summary>
	/// Reads database values: null and DBNull give the type's empty value.
	/// </summary>
	public static class Utility
	{
		public static int GetSafeInt(object value)
		{
			return IsEmpty(value) ? 0 : Convert.ToInt32(value);
		}

		public static bool GetSafeBoolean(object value)
		{
			return !IsEmpty(value) && Convert.ToBoolean(value);
		}

		public static string GetSafeString(object value)
		{
			return IsEmpty(value) ? string.Empty : Convert.ToString(value);
		}

		public static DateTime GetSafeDateTime(object value)
		{
			return IsEmpty(value) ? DateTime.MinValue : Convert.ToDateTime(value);
		}

		/// <summary>
		/// Fills %FirstName% and %LastName% in the format.
		/// </summary>
		public static string GetFullName(string firstName, string lastName, string format)
		{
			return format.Replace("%FirstName%", firstName).Replace("%LastName%", lastName);
		}

		private static bool IsEmpty(object value)
		{
			return value == null || value == DBNull.Value;
		}
	}

	public static class DAToEncoreUserRoleMappingUtility
	{
		/// <summary>
		/// Gives the RoleID of the role in the database's PersonRoles.
		/// </summary>
		public static int mapEAtoDAUserRoles(RoleTypes roleType)
		{
			switch (roleType)
			{
				case RoleTypes.Administrator:
					return 1;
				case RoleTypes.Clinician:
					return 2;
				default:
					throw new ArgumentOutOfRangeException(nameof(roleType));
			}
		}
	}
}
