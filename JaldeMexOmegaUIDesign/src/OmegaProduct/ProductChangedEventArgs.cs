/*
 * Event data carrying the ProductViewModel whose change is reported; it is set at construction and
 * stays replaceable.
 */
using System;
using Welsaria.Omega.Core.Model;

namespace JaldeMex.Omega.UI.Design.OmegaProduct
{
    public class ProductChangedEventArgs : EventArgs
    {
        /// <summary>
        /// No null check is made, so a null product is stored as given.
        /// </summary>
        public ProductChangedEventArgs(ProductViewModel product)
        {
            Product = product;
        }

        public ProductViewModel Product { get; set; }
    }
}
