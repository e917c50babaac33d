using System.Linq;
using Welsaria.Omega.Core.Library.ChannelTypes;
using Welsaria.Omega.Core.Model;

namespace Welsaria.Omega.Core.Design
{
	public static class BusFunctionDesigner
	{
		/// <summary>
		/// Gives the function the preset and the preset's parameter values (through the processor
		/// when one is given); commit saves at once.
		/// </summary>
		public static void ApplyPreset(IFunction function, ChannelTypePreset preset, ActivationProcessor processor, bool commit)
		{
			function.PresetId = preset.Id;
			foreach (var value in preset.ParameterValues)
			{
				var parameter = function.GetParameters(false).FirstOrDefault(p => p.Id == value.Key);
				if (parameter == null)
				{
					continue;
				}
				if (processor != null)
				{
					processor.AddUpdatedParameter(new ProcessingParameter { Function = function, Parameter = parameter, Value = value.Value }, false);
				}
				else
				{
					parameter.Value = value.Value;
				}
			}
			if (commit)
			{
				if (processor != null)
				{
					processor.Commit();
				}
				function.Save();
			}
		}
	}
}
