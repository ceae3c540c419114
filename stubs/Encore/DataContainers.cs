// Stand-in for Encore Pro's data containers (Encore.DataContainers), which can't be had here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Encore.DataContainers.BusinessUnits;

namespace Encore.DataContainers
{
	/// <summary>
	/// Values of Interactions.InteractionTypeID in the database.
	/// </summary>
	public enum InteractionTypes
	{
		HL7Order = 3
	}

	public enum ContactMethodTypes
	{
		email
	}

	public enum UserStatus
	{
		Active,
		Deleted
	}

	public enum RoleTypes
	{
		Administrator,
		Clinician
	}
}

namespace Encore.DataContainers.BusinessUnits
{
	public class Office
	{
		public int Id { get; set; }
	}
}

namespace Encore.DataContainers.People
{
	public class UserPersonProfile
	{
		public string Username { get; set; }
		public string Password { get; set; }
		public UserStatus Status { get; set; }
		public bool Locked { get; set; }
		public EncorePerson WhoAmI { get; set; } = new EncorePerson();
	}

	public class EncorePerson
	{
		public EncorePerson()
		{
			Roles = new EncorePersonRoleCollection(this);
		}

		public int Id { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Title { get; set; }
		public ContactMethodCollection ContactMethods { get; } = new ContactMethodCollection();
		public Office PersonsOffice { get; set; }
		public IList<EncorePersonRole> Roles { get; }
	}

	public class EncorePersonRole
	{
		public EncorePerson AssociatedPerson { get; set; }
		public RoleTypes RoleType { get; set; }
	}

	public class ContactMethodCollection : Dictionary<ContactMethodTypes, string>
	{
		public string GetValue(ContactMethodTypes type)
		{
			return TryGetValue(type, out string value) ? value : null;
		}
	}

	/// <summary>
	/// A person's roles: each role added is associated with the person.
	/// </summary>
	internal class EncorePersonRoleCollection : Collection<EncorePersonRole>
	{
		private readonly EncorePerson person;

		internal EncorePersonRoleCollection(EncorePerson person)
		{
			this.person = person;
		}

		protected override void InsertItem(int index, EncorePersonRole item)
		{
			item.AssociatedPerson = person;
			base.InsertItem(index, item);
		}
	}
}
