/*
 * Builds the navigation menus a user may see. The static constructor loads menu definitions once
 * from JSON files under the application's resource/menus folder: main menus at the top, submenus
 * per subfolder, and second-level submenus per nested subfolder, each keyed by folder name.
 * GetMenus filters those cached definitions by language, roles, disabled functions and region
 * access. It then prunes header entries and main menus left with nothing under them, and returns
 * the result as a serializable Menus object.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Menu
{
    public class Menus
    {
        private static readonly ICollection<MainMenu> s_mainMenus;
        /// <summary>
        /// Keyed by subfolder name. GetMains only lists a main menu whose Name is a key here.
        /// </summary>
        private static IDictionary<string, ICollection<SubMenu>> s_subMenus;
        /// <summary>
        /// The first key is the subfolder name, the second the nested folder name. A subfolder
        /// without nested folders gets no entry.
        /// </summary>
        private static IDictionary<string, IDictionary<string, ICollection<SubMenu>>> s_secondSubMenus;
        private static readonly string s_menuPath;

        static Menus()
        {
            s_menuPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "menus");

            // For duplicate names only the first entry FromFilesMultiple yields is kept; the
            // remaining entries are then sorted by Order.
            s_mainMenus = JsonHelper.FromFilesMultiple<MainMenu>(s_menuPath, "*.menus.json")
                .GroupBy(m => m.Name, (key, g) => g.FirstOrDefault()).OrderBy(m => m.Order).ToList();

            var info = new DirectoryInfo(s_menuPath);
            // A missing menus folder gives no submenus, and GetMains then lists nothing.
            var subPaths = info.Exists ? info.GetDirectories() : Array.Empty<DirectoryInfo>();
            s_subMenus = new Dictionary<string, ICollection<SubMenu>>();
            s_secondSubMenus = new Dictionary<string, IDictionary<string, ICollection<SubMenu>>>();
            foreach (var sub in subPaths)
            {
                s_subMenus[sub.Name] =  JsonHelper.FromFilesMultiple<SubMenu>(sub.FullName, "*.submenus.json")
                    .GroupBy(m => m.Name, (key, g) => g.FirstOrDefault()).OrderBy(m => m.Order).ToList();
                foreach(var sub2 in sub.GetDirectories())
                {
                    if (!s_secondSubMenus.ContainsKey(sub.Name))
                    {
                        s_secondSubMenus[sub.Name] = new Dictionary<string, ICollection<SubMenu>>();
                    }
                    s_secondSubMenus[sub.Name][sub2.Name] = JsonHelper.FromFilesMultiple<SubMenu>(sub2.FullName, "*.secondsubmenus.json")
                        .GroupBy(m => m.Name, (key, g) => g.FirstOrDefault()).OrderBy(m => m.Order).ToList();
                }
            }
        }

        [JsonProperty(PropertyName = "mains")]
        public ICollection<Menu> MainMenus { get; set; }

        [JsonProperty(PropertyName = "subs")]
        public IDictionary<string, ICollection<Menu>> SubMenus { get; set; }

        [JsonProperty(PropertyName = "secondsubs")]
        public IDictionary<string, IDictionary<string, ICollection<Menu>>> SecondSubMenus { get; set; }


        public static Menus GetMenus(string lang, string[] roles, string[] disabledFunctions, bool isAnyRegion)
        {
            var mains = GetMains(lang, roles);
            // This indexer cannot miss, because GetMains only returns main menus whose name is a
            // key of s_subMenus.
            var subMenus = mains.Select(m => m.Name)
                .Aggregate(new Dictionary<string, ICollection<Menu>>(),
                    (dic, n) => {
                        dic[n] = GetSubs(s_subMenus[n], lang, roles, disabledFunctions, isAnyRegion);
                        return dic;
                    });

            // Pairs every visible submenu with its main menu name and filters the matching
            // second-level list if one was loaded. Pairs without such a list add no entry.
            var secondSubMenu = subMenus
                    .SelectMany(s => s.Value, (s, v) => new { first = s.Key, second = v.Name })
                    .Aggregate(new Dictionary<string, IDictionary<string, ICollection<Menu>>>(),
                    (dic, n) => {
                        if (s_secondSubMenus.ContainsKey(n.first) && s_secondSubMenus[n.first].ContainsKey(n.second))
                        {
                            if (!dic.ContainsKey(n.first))
                            {
                                dic[n.first] = new Dictionary<string, ICollection<Menu>>();
                            }
                            dic[n.first][n.second] = GetSubs(s_secondSubMenus[n.first][n.second], lang, roles, disabledFunctions, isAnyRegion);
                        }
                        return dic;
                    });

            // A submenu with a null Url is a group header and is dropped when it has no visible
            // second-level entries. Iterating over ToList copies is what allows removal inside the
            // loop.
            foreach (var type in subMenus.Keys.ToList())
            {
                foreach (var body in subMenus[type].ToList())
                {
                    if(body.Url == null)
                    {
                        if (!secondSubMenu.ContainsKey(type) || !secondSubMenu[type].ContainsKey(body.Name) || secondSubMenu[type][body.Name].Count == 0)
                        {
                            subMenus[type].Remove(body);
                        }
                    }
                }
            }

            // A main menu whose submenus were all filtered or pruned away is removed too. For
            // example, a main menu with one header submenu whose second-level items all fail the
            // role check disappears.
            foreach (var main in mains.ToList())
            {
                if (subMenus.ContainsKey(main.Name) && subMenus[main.Name].Count == 0)
                {
                    mains.Remove(main);
                }
            }

            return new Menus
            {
                MainMenus = mains,
                SubMenus = subMenus,
                SecondSubMenus = secondSubMenu
            };
        }

        /// <summary>
        /// A main menu is listed when the roles share a value with its Roles (null counts as empty)
        /// and a submenu folder of the same name exists. Its Url and Module come from the first
        /// submenu any role may see. That choice checks roles only, so disabled functions and
        /// region access do not affect it.
        /// </summary>
        private static ICollection<Menu> GetMains(string lang, string[] roles)
        {
            var menus = new List<Menu>();
            foreach (var mMenu in s_mainMenus)
            {
                if (roles.Intersect(mMenu.Roles ?? Array.Empty<string>()).Count() != 0 && s_subMenus.ContainsKey(mMenu.Name))
                {
                    try
                    {
                        // First throws InvalidOperationException when no submenu matches a role,
                        // and the catch then leaves this main menu out.
                        var firstUrlMenu = s_subMenus[mMenu.Name].First(s => (s.Roles ?? Array.Empty<string>()).Intersect(roles).Count() != 0);
                        menus.Add(new Menu
                        {
                            Name = mMenu.Name,
                            Title = L10N.X(mMenu.Resource, mMenu.Key, lang),
                            Url = firstUrlMenu.Url,
                            Module = firstUrlMenu.Module,
                            Icon = mMenu.Icon,
                            Hide = mMenu.Hide
                        });
                    }
                    catch (InvalidOperationException)
                    {
                        // found nothing
                    }
                }
            }
            return menus;
        }

        /// <summary>
        /// Keeps an entry when a role matches, its Function is not in disabledFunctions, and it
        /// does not need region access the caller lacks. For example, NeedAnyRegion true with
        /// isAnyRegion false skips the entry. Input order is kept.
        /// </summary>
        private static ICollection<Menu> GetSubs(ICollection<SubMenu> submenus, string lang, string[] roles, string[] disabledFunctions, bool isAnyRegion)
        {
            var menus = new List<Menu>();
            foreach (var sMenu in submenus)
            {
                if (roles.Intersect(sMenu.Roles ?? Array.Empty<string>()).Count() != 0 && !disabledFunctions.Contains(sMenu.Function))
                {
                    if (!isAnyRegion && sMenu.NeedAnyRegion)
                    {
                        continue;
                    }
                    menus.Add(new Menu
                    {
                        Name = sMenu.Name,
                        Title = L10N.X(sMenu.Resource, sMenu.Key, lang),
                        Url = sMenu.Url,
                        Module = sMenu.Module
                    });
                }
            }
            return menus;
        }
    }

    /// <summary>
    /// Menu entry as serialized in the result. Icon is left out of the JSON when null, and GetMenus
    /// sets Icon and Hide only for main menus.
    /// </summary>
    public class Menu
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "module")]
        public string Module { get; set; }

        [JsonProperty(PropertyName ="icon", NullValueHandling =NullValueHandling.Ignore)]
        public string Icon { get; set; }

        [JsonProperty(PropertyName = "hide", NullValueHandling = NullValueHandling.Ignore)]
        public bool Hide { get; set; }
    }

    /// <summary>
    /// Definition entry read from the submenu and second-level submenu JSON files. Order sorts
    /// entries, and Roles, Function and NeedAnyRegion drive the filtering in GetSubs.
    /// </summary>
    public class SubMenu
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }

        [JsonProperty(PropertyName = "roles")]
        public string[] Roles { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "url")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "module")]
        public string Module { get; set; }

        [JsonProperty(PropertyName = "function")]
        public string Function { get; set; }

        [JsonProperty(PropertyName = "needAnyRegion")]
        public bool NeedAnyRegion { get; set; }
    }
}
