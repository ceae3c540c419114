/*
 * Holds one procedure order as the data layer writes and reads it. InteractionID is the key
 * returned on creation, and Active reads false once the order is cancelled.
 */
using System;

namespace Obtedex.HL7.HL7Encore.DataContainers
{
	/// <summary>
	/// A procedure order that arrived by HL7.
	/// </summary>
	public class HL7Order
	{
		public int InteractionID { get; set; }
		public string OrderNumber { get; set; }
		public int DeviceID { get; set; }
		public int UnitModeID { get; set; }
		public int UnitModeGroupID { get; set; }
		public DateTime TransactionTime { get; set; }
		public DateTime EffectiveTime { get; set; }
		public string PatientClass { get; set; }
		public string Location { get; set; }
		public bool Active { get; set; }
	}
}
