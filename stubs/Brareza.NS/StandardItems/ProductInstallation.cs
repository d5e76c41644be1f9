/*
 * Stands in for the platform's product installation item
 * (Brareza.NS.StandardItems.Product.ProductInstallation): the item that records a product's
 * install.
 */
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Product
{
    public class ProductInstallation : Item
    {
    }
}
