/*
 * Saves settings and reads them back for company 1, then creates a procedure order for patient
 * 1001 and prints the order that the patient's active-order lookup resolves to. Each run writes
 * new rows, and all calls share one HL7DataAccess.
 */
using System;
using Obtedex.HL7.HL7Encore.DAL.Interface;
using Obtedex.HL7.HL7Encore.DAL.SQLServer;
using Obtedex.HL7.HL7Encore.DataContainers;

namespace Obtedex.HL7.HL7Encore.Example
{
	/// <summary>
	/// Saves a company's HL7 settings and a patient's procedure order, and prints what it reads back.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			const int companyID = 1, patientID = 1001;
			// The concrete SQL Server data access is held as the interface, so the example calls
			// only what IHL7DataAccess declares.
			IHL7DataAccess data = new HL7DataAccess();

			// "Download" is one of the two trigger strings the tests use; the other is
			// "Prescription".
			data.SaveHL7Settings(companyID, new HL7Settings { HL7Enabled = true, ResultsTrigger = "Download", OnlyActiveOrders = true });
			HL7Settings settings = data.GetHL7Settings(companyID);
			Console.WriteLine("Company {0}: HL7 enabled {1}, results trigger {2}, only active orders {3}",
				companyID, settings.HL7Enabled, settings.ResultsTrigger, settings.OnlyActiveOrders);

			// UnitModeGroupID, TransactionTime and PatientClass stay at their defaults.
			HL7Order order = new HL7Order { OrderNumber = "ORD-1001", DeviceID = 12, UnitModeID = 4, EffectiveTime = DateTime.Today, Location = "Sleep lab" };
			data.CreateNewProcedureOrder(order, patientID, companyID, "hl7");
			// The interaction ID that CreateNewProcedureOrder returns is not kept. GetActiveOrder
			// gives the interaction ID of the patient's active order, and GetOrder reads that
			// order in full.
			order = data.GetOrder(data.GetActiveOrder(patientID));
			Console.WriteLine("Patient {0}: active order {1}, device {2}, mode {3}, from {4:d} at {5}",
				patientID, order.OrderNumber, order.DeviceID, order.UnitModeID, order.EffectiveTime, order.Location);
		}
	}
}
