/*
 * Checks the company lists and the creation of the HL7 service user. The first test writes users,
 * offices and clinicians for two random companies straight into the database and expects only the
 * given company's rows. The other tests build profiles with NewProfile and check either the rows
 * that CreateUserPerson writes or that a failed creation writes none.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Encore.DataContainers;
using Encore.DataContainers.BusinessUnits;
using Encore.DataContainers.People;
using Encore.Exception;
using Obtedex.HL7.HL7Encore.DAL.SQLServer;
using Xunit;

namespace Obtedex.HL7.HL7Encore.Tests
{
	public class UserTests
	{
		[Fact]
		public void OfficesAndCliniciansAreThoseOfTheCompany()
		{
			HL7DataAccess data = new HL7DataAccess();
			int companyID = Db.NewCompany(), otherCompanyID = Db.NewCompany();
			string userName = "user-" + Guid.NewGuid().ToString("N");
			// The lookups take a user name, so a user row for this company is written first.
			Db.Scalar("INSERT INTO Users (Username, Password, PersonID, CompanyID, Deleted, Locked) VALUES ('" + userName + "', '', 0, " + companyID + ", 0, 0)");
			int office = Convert.ToInt32(Db.Scalar("INSERT INTO Offices (CompanyID, OfficeName) VALUES (" + companyID + ", 'North') RETURNING OfficeID"));
			int clinician = Convert.ToInt32(Db.Scalar("INSERT INTO Clinicians (CompanyID, FirstName, LastName) VALUES (" + companyID + ", 'Ann', 'Lee') RETURNING ClinicianID"));
			Db.Scalar("INSERT INTO Offices (CompanyID, OfficeName) VALUES (" + otherCompanyID + ", 'South')");
			Db.Scalar("INSERT INTO Clinicians (CompanyID, FirstName, LastName) VALUES (" + otherCompanyID + ", 'Bo', 'Ray')");

			Assert.Equal(new Dictionary<int, string> { [office] = "North" }, data.GetAllOffices(companyID, userName));
			// A clinician's name is given as "LastName, FirstName", so Ann Lee reads "Lee, Ann".
			Assert.Equal(new Dictionary<int, string> { [clinician] = "Lee, Ann" }, data.GetAllClinicians(companyID, userName));
		}

		[Fact]
		public void ServiceUserIsCreatedWithItsRoles()
		{
			// Username sets the acting user of the data access.
			HL7DataAccess data = new HL7DataAccess { Username = "admin" };
			UserPersonProfile profile = NewProfile(RoleTypes.Administrator, RoleTypes.Clinician);
			Assert.False(data.DoesHL7ServiceUserExist(profile.Username));

			// CreateUserPerson returns true and fills profile.WhoAmI.Id, which the queries below
			// use to find the new person.
			Assert.True(data.CreateUserPerson(profile, 90, 1));

			string person = " WHERE PersonID = " + profile.WhoAmI.Id;
			Assert.True(data.DoesHL7ServiceUserExist(profile.Username));
			// The password is stored as the SHA-1 hash of its ASCII bytes, not as text.
			Assert.Equal(SHA1.HashData(Encoding.ASCII.GetBytes("secret")), Db.Scalar("SELECT Password FROM Users" + person));
			Assert.Equal("Service hl7@example.org", Db.Scalar("SELECT CONCAT(LastName, ' ', Email) FROM People" + person));
			// Roles are stored as RoleIDs through mapEAtoDAUserRoles: Administrator is 1 and
			// Clinician is 2, giving "1,2".
			Assert.Equal("1,2", Db.Scalar("SELECT GROUP_CONCAT(RoleID ORDER BY RoleID) FROM PersonRoles" + person));
		}

		[Fact]
		public void UserThatCannotBeCreatedLeavesNothingBehind()
		{
			HL7DataAccess data = new HL7DataAccess { Username = "admin" };
			UserPersonProfile profile = NewProfile(RoleTypes.Clinician);
			data.CreateUserPerson(profile, 90, 1);
			object people = Db.Scalar("SELECT COUNT(*) FROM People");

			UserPersonProfile taken = NewProfile(RoleTypes.Clinician);
			taken.Username = profile.Username;
			// A user name already taken gives false instead of an exception.
			Assert.False(data.CreateUserPerson(taken, 90, 1));

			UserPersonProfile twiceInRole = NewProfile(RoleTypes.Clinician, RoleTypes.Clinician);
			// The same role twice throws. Afterwards no user exists and the People count is
			// unchanged, so nothing from the attempt remains.
			Assert.Throws<DataAccessException>(() => data.CreateUserPerson(twiceInRole, 90, 1));
			Assert.False(data.DoesHL7ServiceUserExist(twiceInRole.Username));
			Assert.Equal(people, Db.Scalar("SELECT COUNT(*) FROM People"));

			UserPersonProfile noPassword = NewProfile(RoleTypes.Clinician);
			noPassword.Password = null;
			// A null password also throws. A later valid profile still succeeds, so failed
			// creations leave this data access usable.
			Assert.Throws<DataAccessException>(() => data.CreateUserPerson(noPassword, 90, 1));
			Assert.True(data.CreateUserPerson(NewProfile(RoleTypes.Clinician), 90, 1));
		}

		/// <summary>
		/// Each profile gets a fresh GUID user name, so profiles never clash with each other or
		/// with earlier runs.
		/// </summary>
		private static UserPersonProfile NewProfile(params RoleTypes[] roleTypes)
		{
			UserPersonProfile profile = new UserPersonProfile
			{
				Username = "hl7-" + Guid.NewGuid().ToString("N"),
				Password = "secret",
				WhoAmI = { FirstName = "HL7", LastName = "Service", PersonsOffice = new Office { Id = 1 } }
			};
			profile.WhoAmI.ContactMethods[ContactMethodTypes.email] = "hl7@example.org";
			foreach (RoleTypes roleType in roleTypes)
			{
				// Adding a role through Roles sets its AssociatedPerson to WhoAmI.
				profile.WhoAmI.Roles.Add(new EncorePersonRole { RoleType = roleType });
			}
			return profile;
		}
	}
}
