using System;
using System.Runtime.CompilerServices;

namespace DB
{
	/// <summary>
	/// A single timestamped reading. Error carries a status code next to the value.
	/// </summary>
	public partial class PenData : IComparable
	{
#if false
		public DateTime DT;
		public Double Value;
		public byte Error;


		/// <summary>
		/// Converts the status code into the short text shown in place of a value. Codes not listed
		/// here show the generic "Ошибка".
		/// </summary>
		public String GetError()
		{
			switch (Error)
			{
				case 0:
					return "";
				case 1:
					return "-AL-";
				case 3:
					return "Обрыв";
				case 99:
					return "Связь";
                case 0xb7:
                    return "----------------";
                default:
					return "Ошибка";
			}
		}
#endif

		public PenData(DateTime DT, Double Value, byte Error)
		{
			this.DT = DT;
			this.Value = Value;
			this.Error = Error;
		}

#if false
		/// <summary>
		/// Produces quoted, comma-separated fields. DT and Value are formatted with the current
		/// culture.
		/// </summary>
		public override string ToString()
		{
			return "'" + DT + "','" + Value + "','" + Error + "'";
		}

		#region IComparable Members

		/// <summary>
		/// Orders readings by time only, so two readings with the same DT compare as equal. Any
		/// object that is not a PenData also compares as equal instead of throwing.
		/// </summary>
		public int CompareTo(object rhs)
		{
			if (rhs is PenData)
			{
				PenData rd = (PenData)rhs;
				if (DT < rd.DT) return -1;
				else if (DT > rd.DT) return 1;
				else return 0;
			}
			else return 0;
		}

		#endregion
#endif
	}
	/// <summary>
	/// A timestamped on/off state, ordered by time the same way as PenData.
	/// </summary>
	public class SetData : IComparable
	{
		public DateTime DT;
		public Boolean State;

		public SetData(DateTime DT, Boolean State)
		{
			this.DT = DT;
			this.State = State;
		}

		public override string ToString()
		{
			return "'" + DT + "','" + Convert.ToByte(State) + "'";
		}

		#region IComparable Members

		public int CompareTo(object rhs)
		{
			if (rhs is SetData)
			{
				SetData rd = (SetData)rhs;
				if (DT < rd.DT) return -1;
				else if (DT > rd.DT) return 1;
				else return 0;
			}
			else return 0;
		}

		#endregion
	}
	/// <summary>
	/// A timestamped relay state. It has the same layout and time ordering as SetData, but is kept
	/// as its own type.
	/// </summary>
	public class ReleData : IComparable
	{
		public DateTime DT;
		public Boolean State;
		public ReleData(DateTime DT, Boolean State)
		{
			this.DT = DT;
			this.State = State;
		}

		public override string ToString()
		{
			return "'" + DT + "','" + Convert.ToByte(State) + "'";
		}

		#region IComparable Members

		public int CompareTo(object rhs)
		{
			if (rhs is ReleData)
			{
				ReleData rd = (ReleData)rhs;
				if (DT < rd.DT) return -1;
				else if (DT > rd.DT) return 1;
				else return 0;
			}
			else return 0;
		}

		#endregion
	}
}
