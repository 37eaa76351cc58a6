/*
 * Holds three lists of reference rows: categories, countries and packages. Each row type is a
 * nested class whose key property carries the sqlite-net PrimaryKey attribute, which marks it as
 * the key column for local SQLite storage. The outer class has no key of its own and only bundles
 * the lists.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace ObreRel.Model
{
    public class CompanyRegisterSettings
    {

        /// <summary>
        /// Every list is null until assigned, since no property here has an initializer.
        /// </summary>
        public List<Category> Categories { get; set; }
        public List<Country> Countries { get; set; }
        public List<Packagee> Package { get; set; }
        public class Category
        {

            [PrimaryKey]
            public int Id { get; set; }
            public string ArName { get; set; }
            public string EnName { get; set; }
            public DateTime? CreationDate { get; set; }
            public DateTime? UpdateDate { get; set; }
            public bool IsDeleted { get; set; }
        }
        /// <summary>
        /// Being nested, this is CompanyRegisterSettings.Country, a separate type from
        /// ObreRel.Model.Country in Task.cs, which has no CountryFlag and no PrimaryKey attribute.
        /// </summary>
        public class Country
        {
            [PrimaryKey]
            public int Id { get; set; }
            public string ArName { get; set; }
            public string EnName { get; set; }
            public DateTime? CreationDate { get; set; }
            public DateTime? UpdateDate { get; set; }
            public bool IsDeleted { get; set; }
            public string CountryCode { get; set; }
            public string CountryFlag { get; set; }
        }
        public class Packagee
        {
            /// <summary>
            /// Keyed on PackageID rather than Id, unlike the two sibling row classes.
            /// </summary>
            [PrimaryKey]
            public int PackageID { get; set; }
            public double Price { get; set; }
            public int NoOfUsers { get; set; }
            public int? CreationUserID { get; set; }
            public int? UpdatedUserID { get; set; }
            public DateTime? CreationDate { get; set; }
            public DateTime? UpdatedDate { get; set; }
            public bool IsActive { get; set; }
            public string SmallImage { get; set; }
            public string LargeImage { get; set; }
            public string ArabicTitle { get; set; }
            public string EnglishTitle { get; set; }
            public string ArabicDescription { get; set; }
            public string EnglishDescription { get; set; }

        }
    }
}
