/*
 * Checks the order lifecycle through HL7DataAccess against the database: creating an order and
 * reading it back, the newest order being the active one, cancellation, and the links from other
 * interactions back to the active order. Each test uses a random patient from Db, so rows from
 * earlier runs are unlikely to collide. Company 1 is used throughout.
 */
using System;
using Encore.DataContainers;
using Obtedex.HL7.HL7Encore.DAL.SQLServer;
using Obtedex.HL7.HL7Encore.DataContainers;
using Xunit;

namespace Obtedex.HL7.HL7Encore.Tests
{
	public class OrderTests
	{
		[Fact]
		public void CreatedOrderReadsBack()
		{
			HL7DataAccess data = new HL7DataAccess();
			HL7Order order = new HL7Order
			{
				OrderNumber = "ORD-1",
				DeviceID = 12,
				UnitModeID = 4,
				UnitModeGroupID = 7,
				TransactionTime = new DateTime(2026, 12, 1, 8, 30, 0),
				EffectiveTime = new DateTime(2026, 12, 2, 9, 0, 0),
				PatientClass = "O",
				Location = "Sleep lab"
			};

			int interactionID = data.CreateNewProcedureOrder(order, Db.NewPatient(), 1, "hl7");
			HL7Order read = data.GetOrder(interactionID);

			Assert.Equal(interactionID, read.InteractionID);
			// A newly created order reads back as Active.
			Assert.Equal(("ORD-1", 12, 4, 7, "O", "Sleep lab", true), (read.OrderNumber, read.DeviceID, read.UnitModeID, read.UnitModeGroupID, read.PatientClass, read.Location, read.Active));
			Assert.Equal((order.TransactionTime, order.EffectiveTime), (read.TransactionTime, read.EffectiveTime));

			// An order made without a device stores NULL in DeviceID, yet GetOrder reads both
			// DeviceID and UnitModeID back as 0.
			int withoutDevice = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "ORD-2" }, Db.NewPatient(), 1, "hl7");
			Assert.Null(Db.Scalar("SELECT DeviceID FROM HL7Orders WHERE InteractionID = " + withoutDevice));
			HL7Order plain = data.GetOrder(withoutDevice);
			Assert.Equal((0, 0), (plain.DeviceID, plain.UnitModeID));
			// GetOrder is expected to give null, not throw, when no order has the ID.
			Assert.Null(data.GetOrder(-1));
		}

		[Fact]
		public void CancelledOrderIsNoLongerActive()
		{
			HL7DataAccess data = new HL7DataAccess();
			int patientID = Db.NewPatient();
			// With two orders for one patient, the later one is active. Cancelling it makes the
			// earlier one active again instead of leaving none.
			int older = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "A" }, patientID, 1, "hl7");
			int newer = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "B" }, patientID, 1, "hl7");
			Assert.Equal(newer, data.GetActiveOrder(patientID));

			data.CancelProcedureOrder(newer);

			Assert.Equal(older, data.GetActiveOrder(patientID));
			// A cancelled order can still be read, with Active false.
			Assert.False(data.GetOrder(newer).Active);
		}

		[Fact]
		public void DeviceAndModeOfOrderAreUpdated()
		{
			HL7DataAccess data = new HL7DataAccess();
			int orderID = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "C" }, Db.NewPatient(), 1, "hl7");

			// The new device 21 and mode 3 replace the NULLs of an order created without them.
			data.UpdatedOrderDeviceAndMode(orderID, 21, 3, 1, "clinician");

			HL7Order read = data.GetOrder(orderID);
			Assert.Equal((21, 3), (read.DeviceID, read.UnitModeID));
		}

		[Fact]
		public void InteractionsTraceBackToPatientAndActiveOrder()
		{
			HL7DataAccess data = new HL7DataAccess();
			int patientID = Db.NewPatient();
			int orderID = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "D" }, patientID, 1, "hl7");

			// This makes a separate interaction of type HL7Order for the patient, not a second
			// order.
			int interactionID = data.InsertOrderInteraction(patientID, 1, "hl7");

			Assert.Equal((int)InteractionTypes.HL7Order, Convert.ToInt32(Db.Scalar("SELECT InteractionTypeID FROM Interactions WHERE InteractionID = " + interactionID)));
			Assert.Equal(patientID, data.GetPatientIDFromInteractionID(interactionID));
			Assert.Equal(orderID, data.GetOrderInteractionFromInteraction(interactionID));
			// A prescription interaction written straight into the database also traces back to
			// the active order.
			Assert.Equal(orderID, data.GetOrderInteractionFromInteraction(Db.NewInteraction(patientID, Db.Prescription)));
		}

		[Fact]
		public void PrescriptionOfActiveOrderIsPendingOrSent()
		{
			HL7DataAccess data = new HL7DataAccess();
			int patientID = Db.NewPatient();
			int orderID = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "E" }, patientID, 1, "hl7");
			// Of a sent and a failed prescription, only the sent one counts for the active order.
			int sent = Db.NewInteraction(patientID, Db.Prescription);
			int failed = Db.NewInteraction(patientID, Db.Prescription);
			data.MarkInteractionAsSent(sent);
			data.MarkInteractionAsFailed(failed, "No ACK");
			Assert.Equal(sent, data.GetPrescriptionForActiveOrder(patientID));

			// A newer pending prescription takes over from the sent one.
			int pending = Db.NewInteraction(patientID, Db.Prescription);
			data.MarkInteractionAsPending(pending);
			Assert.Equal(pending, data.GetPrescriptionForActiveOrder(patientID));

			// With the only order cancelled, the patient has no active order, so the result is 0.
			data.CancelProcedureOrder(orderID);
			Assert.Equal(0, data.GetPrescriptionForActiveOrder(patientID));
		}
	}
}
