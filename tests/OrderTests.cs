using System;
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
			Assert.Equal(("ORD-1", 12, 4, 7, "O", "Sleep lab", true), (read.OrderNumber, read.DeviceID, read.UnitModeID, read.UnitModeGroupID, read.PatientClass, read.Location, read.Active));
			Assert.Equal((order.TransactionTime, order.EffectiveTime), (read.TransactionTime, read.EffectiveTime));

			int withoutDevice = data.CreateNewProcedureOrder(new HL7Order { OrderNumber = "ORD-2" }, Db.NewPatient(), 1, "hl7");
			Assert.Null(Db.Scalar("SELECT DeviceID FROM HL7Orders WHERE InteractionID = " + withoutDevice));
			Assert.Equal((0, 0), (data.GetOrder(withoutDevice).DeviceID, data.GetOrder(withoutDevice).UnitModeID));
			Assert.Null(data.GetOrder(-1));
		}
	}
}
