/*
 * Loads credential definitions from every JSON file in the application's resource/credentials
 * folder, sorted by Order. Each call returns them as DTOs with the title localized for the
 * requested language.
 */
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.G10NUtils;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Credential
{
    public static class CredentialProvider
    {
        private static string s_credentialPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resource", "credentials");

        /// <summary>
        /// Static fields initialize in textual order, so this must stay below s_credentialPath. It
        /// is loaded once, so files changed later are not seen.
        /// </summary>
        private static ICollection<Model.Credential> s_credentials = JsonHelper.FromFilesSingle<Model.Credential>(s_credentialPath, "*.json").OrderBy(c => c.Order).ToList();

        public static ICollection<CredentialDto> GetCredentials(string lang)
        {
            return s_credentials.Select(c => new CredentialDto()
            {
                Name = c.Name,
                Component = c.Component,
                Title = L10N.X(c.Resource, c.Key, lang),
                Order = c.Order,
                AccessPrivileges = c.AccessPrivileges
            }).ToList();
        }
    }
}
