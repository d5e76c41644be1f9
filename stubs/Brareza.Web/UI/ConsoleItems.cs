/*
 * Stands in for the platform console's item database as the web console meets it
 * (Brareza.NS.UI): at start the console holds the items its products installed, kept here as item
 * XML files (<item guid= classGuid=> ...) in the application's App_Data/Items folder; and the
 * console's New menu (Console/NewItem.ashx?classGuid=&name=) makes an item of a class, saves it and opens
 * the item's page, as choosing New in the console's tree does.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI
{
    public static class ConsoleItems
    {
        /// <summary>
        /// Imports and saves every item file of the folder, in name order.
        /// </summary>
        public static int Load(string folder)
        {
            if (!Directory.Exists(folder))
                return 0;
            string[] files = Directory.GetFiles(folder, "*.xml").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            foreach (string file in files)
                Item.Import(File.ReadAllText(file)).Save();
            return files.Length;
        }
    }

    public class NewItemHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            Guid classGuid;
            if (!Guid.TryParse(context.Request.QueryString["classGuid"], out classGuid))
                throw new HttpException(400, "classGuid names no item class.");
            Type itemClass = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .SelectMany(a =>
                {
                    try { return a.GetTypes(); }
                    catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
                })
                .FirstOrDefault(t => typeof(Item).IsAssignableFrom(t) && !t.IsAbstract && t.IsDefined(typeof(GuidAttribute), false) && t.GUID == classGuid);
            if (itemClass == null)
                throw new HttpException(404, "No item class is registered under " + classGuid.ToString("B") + ".");

            var item = (Item)Activator.CreateInstance(itemClass);
            item.Guid = Guid.NewGuid();
            item.Name = context.Request.QueryString["name"] ?? "New " + itemClass.Name;
            item.Save();
            string page = item.GetBaseUrl(new Hashtable());
            context.Response.Redirect(page + (page.Contains("?") ? "&" : "?") + "ItemGuid=" + item.Guid, false);
        }
    }
}

namespace Brareza.NS.UI
{
    /// <summary>
    /// A page of the console's menu: the console shows its name and description as the title of
    /// the page that carries its Guid.
    /// </summary>
    [Guid("5e0f2b7a-9c41-4d83-b6e2-7a1d3c5f8e90")]
    public class WebPageItem : Item
    {
    }
}
