using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenraRa.AllaBex.RwxUI.Model
{
	public class RwxButton
	{
		public int? Id { get; set; }
		public bool? NonInteractive { get; set; }
	}

	/// <summary>
	/// The hardware buttons of a device, as they appear in its views.
	/// </summary>
	public static class HardwareButtons
	{
		public static readonly RwxButton OK = new RwxButton { Id = 1 };
		public static readonly RwxButton Cancel = new RwxButton { Id = 2 };
	}

	public class RwxView
	{
		public RwxButton[] Buttons { get; set; }

		/// <summary>
		/// Gives each button without an id the next free one.
		/// </summary>
		public void EnsureButtonIds()
		{
			var buttons = Buttons ?? new RwxButton[0];
			var next = buttons.Max(b => b.Id) ?? 0;

			foreach (var button in buttons.Where(b => (b.Id ?? 0) == 0))
			{
				button.Id = ++next;
			}
		}
	}

	/// <summary>
	/// An event of a view: its name, value and the view it belongs to.
	/// </summary>
	public class RwxEvent
	{
		public RwxEvent(string name, object value, string viewId)
		{
			Name = name;
			Value = value;
			ViewId = viewId;
		}

		public string Name { get; }
		public object Value { get; }
		public string ViewId { get; }
	}

	public class RwxEvent<T> : RwxEvent
	{
		public RwxEvent(string name, T value, string viewId) : base(name, value, viewId)
		{
		}

		public RwxEvent(RwxEvent e) : base(e.Name, e.Value == null ? default(T) : JToken.FromObject(e.Value).ToObject<T>(), e.ViewId)
		{
		}
	}
}
