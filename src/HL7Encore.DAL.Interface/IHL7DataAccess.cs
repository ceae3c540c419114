/*
 * Declares the data operations of the HL7 integration, which are almost all keyed by integer IDs.
 * A procedure order is known by the interaction ID that CreateNewProcedureOrder returns, and the
 * update, cancel and read calls take that same ID. The queue methods move interactions between
 * pending, sent and failed. The rest cover per-company settings, database checks, the lists of
 * offices and clinicians, and creating a service user.
 */
using System.Collections.Generic;
using Encore.DataContainers.People;
using Obtedex.HL7.HL7Encore.DataContainers;

namespace Obtedex.HL7.HL7Encore.DAL.Interface
{
	public interface IHL7DataAccess
	{
		void UpdatedOrderDeviceAndMode(int orderID, int deviceID, int unitModeID, int companyID, string userName);
		int CreateNewProcedureOrder(HL7Order order, int patientID, int companyId, string userName);
		void CancelProcedureOrder(int interactionID);
		int GetActiveOrder(int patientID);
		int InsertOrderInteraction(int patientID, int companyId, string userName);
		HL7Order GetOrder(int interactionID);
		IList<int> GetAllPendingDownloadInteractions();
		IList<int> GetAllPendingPrescriptionInteractions();
		void MarkInteractionAsSent(int interactionID);
		void MarkInteractionAsPending(int interactionID);
		void MarkInteractionAsFailed(int interactionID, string reason);
		/// <summary>
		/// The tests expect any interaction of a patient, including a prescription interaction made
		/// outside this layer, to lead back to that patient's active order.
		/// </summary>
		int GetOrderInteractionFromInteraction(int interactionID);
		int GetPatientIDFromInteractionID(int interactionID);
		int GetPrescriptionForActiveOrder(int patientID);
		bool SaveHL7Settings(int companyId, HL7Settings settings);
		Dictionary<int, string> GetAllOffices(int companyId, string userName);
		Dictionary<int, string> GetAllClinicians(int companyId, string userName);
		bool IsValidHL7EncoreDB(string serverAddress, int companyID);
		bool HasHL7SettingsTable(string serverAddress);
		HL7Settings GetHL7Settings(int CompanyID);
		void DeletePendingPrescriptionInteractions(int patientID);
		bool IsInteractionPending(int interactionID);
		bool DoesHL7ServiceUserExist(string HL7ServiceUserName);
		bool CreateUserPerson(UserPersonProfile profile, int pwdExpirationOffset, int companyID);
	}
}
