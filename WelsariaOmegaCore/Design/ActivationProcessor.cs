using System.Collections.Generic;
using System.Linq;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	/// <summary>
	/// Gathers parameter changes of one device (bus device or load) and applies them together:
	/// GetProcessingParameter gives a parameter of a channel, AddUpdatedParameter records its new
	/// value, Commit writes the recorded values to the functions and saves.
	/// </summary>
	public class ActivationProcessor
	{
		private readonly List<ProcessingParameter> updated = new List<ProcessingParameter>();

		public AbstractDevice Device { get; }

		public ActivationProcessor()
		{
		}

		public ActivationProcessor(BusDevice device)
		{
			Device = device;
		}

		public ActivationProcessor(PowerDevice device)
		{
			Device = device;
		}

		/// <summary>
		/// The parameter of that id of the device's function on that channel; null when none.
		/// </summary>
		public ProcessingParameter GetProcessingParameter(string channelId, string parameterId)
		{
			var function = Device?.GetFunctions().FirstOrDefault(f => f.ChannelId == channelId);
			var parameter = function?.GetParameters(false).FirstOrDefault(p => p.Id == parameterId);
			return parameter == null ? null : new ProcessingParameter { Function = function, Parameter = parameter, Value = parameter.Value };
		}

		public void AddUpdatedParameter(ProcessingParameter parameter, bool computeActivation)
		{
			updated.RemoveAll(p => p.Parameter == parameter.Parameter);
			updated.Add(parameter);
			if (computeActivation)
			{
				ComputeActivation(true);
			}
		}

		/// <summary>
		/// Gives the recorded values to their parameters.
		/// </summary>
		public void ComputeActivation(bool all)
		{
			foreach (ProcessingParameter parameter in updated)
			{
				parameter.Parameter.Value = parameter.Value;
			}
		}

		public void Commit()
		{
			ComputeActivation(true);
			updated.Clear();
			(Device?.Domain?.GetRoot() as Installation)?.Save();
		}
	}

	/// <summary>
	/// A parameter of a function while its change waits in an ActivationProcessor.
	/// </summary>
	public class ProcessingParameter
	{
		public IFunction Function { get; set; }
		public BusParameter Parameter { get; set; }
		public string Value { get; set; }
	}
}
