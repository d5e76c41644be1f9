/*
 * Stands in for the platform's product solution item (Brareza.NS.StandardItems.Product.Solution):
 * the item a product shows in the console.
 */
using Brareza.NS.ItemManagement;

namespace Brareza.NS.StandardItems.Product
{
    public class Solution : Item
    {
    }
}
