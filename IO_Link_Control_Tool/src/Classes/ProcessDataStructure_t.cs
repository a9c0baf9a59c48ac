/*
 * Resolves a display name, a raw value and an active state for one process-data layout, all read
 * live from the layout's ProcessData and its optional condition. Index, Subindex and IsActive fall
 * back to 0, 0 and true when no condition exists. Name must be read before Data, because reading
 * Name is the only way Data gets set.
 */
namespace SolvoTra.IO_Link_Control_Tool.Classes
{
	using System;
	using SolvoTra.IOLink.IODD.Datatypes;
	using SolvoTra.IOLink.IODD.Models;
	using SolvoTra.IOLink.IODD.Types;

	[Serializable]
	
	public sealed class ProcessDataStructure_t
	{
		public readonly ProcessDataLayoutModel_t ProcessDataLayout;

		public ProcessDataStructure_t(ProcessDataLayoutModel_t processDataLayout)
		{
			ProcessDataLayout = processDataLayout;
		}

		public ProcessData_t ProcessData
		{
			get { return ProcessDataLayout.ProcessData; }
		}

		public ushort Index
		{
			get
			{
				// The index comes from the condition's variable; without a condition 0 is
				// returned.
				if (ProcessData.Condition != null)
					return ProcessData.Condition.Variable.Index;

				return 0;
			}
		}

		public byte Subindex
		{
			get
			{
				// A subindex exists only when the condition targets a record item; a plain
				// variable condition yields 0.
				if (ProcessData.Condition != null && ProcessData.Condition.RecordItem != null)
					return ProcessData.Condition.RecordItem.Subindex;

				return 0;
			}
		}

		public byte[] Data { get; private set; }

		/// <summary>
		/// Reading Name has a side effect. When a condition exists, it stores the raw bytes of the
		/// condition value in Data, taken from a copy of the record item's or variable's datatype
		/// so the value the program holds (and with it the layout in force) stays. Data stays
		/// unset until Name has been read.
		/// </summary>
		public string Name
		{
			get
			{
				if (ProcessData != null)
				{
					if (ProcessData.Condition != null)
					{
						SimpleDatatype_t simpleDatatype = null;

						if (ProcessData.Condition.RecordItem != null)
							simpleDatatype = ProcessData.Condition.RecordItem.SimpleDatatype;

						else
							simpleDatatype = ProcessData.Condition.Variable.Datatype as SimpleDatatype_t;
						simpleDatatype = simpleDatatype?.Clone() as SimpleDatatype_t;
						if (simpleDatatype != null)
						{
							SingleValue_t singleValue = null;
							Boolean_t @boolean = simpleDatatype as Boolean_t;
							if (@boolean != null)
							{
								// Boolean condition values match case-insensitively: "0", "false"
								// or "FALSE" select the single value whose boolean form is 0, and
								// any other text selects the one whose form is 0xFF.
								if (ProcessData.Condition.Value.Equals("0") || ProcessData.Condition.Value.Equals("false", System.StringComparison.OrdinalIgnoreCase))
									singleValue = @boolean.SingleValues.Find(x => x.ToBoolean() == 0);
								else
									singleValue = @boolean.SingleValues.Find(x => x.ToBoolean() == 0xFF);
							}
							else
							{
								UInteger_t @uint = simpleDatatype as UInteger_t;
								if (@uint != null)
								{
									// The condition text is parsed as a decimal number and
									// compared with each single value's numeric form, so "3" finds
									// the entry whose value is 3.
									singleValue = @uint.SingleValues.Find(x => x.ToUInt64() == ulong.Parse(ProcessData.Condition.Value));
								}
								else
								{
									Integer_t @int = simpleDatatype as Integer_t;
									if (@int != null)
									{
										singleValue = @int.SingleValues.Find(x => x.ToInt64() == long.Parse(ProcessData.Condition.Value));
									}
								}
							}

							string error = "";
							if (singleValue != null)
							{
								// A matched single value's own value text is written into the
								// cloned datatype, so Data holds its encoding. If the entry has no
								// defined name, the code falls through to the Id or direction name
								// below.
								simpleDatatype.TrySetValue(singleValue.Value, ref error);
								Data = simpleDatatype.GetRawData();

								if (singleValue.NameIsDefined())
								{
									return singleValue.Name.Value;
								}
							}
							else
							{
								// This branch runs when no single value matched or the datatype is
								// not Boolean, unsigned or signed integer. The raw condition text
								// is then encoded directly.
								simpleDatatype.TrySetValue(ProcessData.Condition.Value, ref error);
								Data = simpleDatatype.GetRawData();
							}

						}
					}

					// A layout with both directions is named by its Id. Otherwise the name of the
					// one existing direction is used.
					if (ProcessData.ProcessDataIn != null && ProcessData.ProcessDataOut != null)
						return ProcessData.Id;

					if (ProcessData.ProcessDataIn != null)
						return ProcessData.ProcessDataIn.Name.Value;

					if (ProcessData.ProcessDataOut != null)
						return ProcessData.ProcessDataOut.Name.Value;
				}

				return string.Empty;
			}

		}

		public bool IsActive
		{
			// A layout without a condition always counts as active.
			get { return ProcessData.Condition?.IsConditionMet() ?? true; }
		}
	}
}
