using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.Common.Controls.OmegaProduct
{
    public static class ProductParameterHelper
    {
        /// <summary>
        /// Label of a parameter: its definition's name, its id when it has none. Basic and
        /// advanced parameters are named alike by the catalog, so isBasic changes nothing here.
        /// </summary>
        public static string GetParameterLabel(BusParameter parameter, bool isBasic)
        {
            return string.IsNullOrEmpty(parameter.Definition?.Name) ? parameter.Id : parameter.Definition.Name;
        }
    }
}
