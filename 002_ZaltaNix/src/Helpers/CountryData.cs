/*
 * Holds a fixed table of countries, each with an alpha-2 code, an alpha-3 code, a display name and
 * a sort priority. Two read-only views are built from that table once, at type initialization:
 * AllCountries, sorted by priority and then by name, and PickerItems, which puts a "None" entry
 * with an empty code in front of them. Resolve maps stored or typed text back to an alpha-2 code
 * by scanning the same table, so the picker's values and Resolve's results come from one source.
 * Static field initializers run in textual order, so the array must stay declared above the two
 * lists built from it, or they would be built from null.
 */
namespace ZaltaNix.Helpers;

/// <summary>
/// Customer geo-code country list, ISO 3166 style. The complete list of countries, alphabetical,
/// keyed by the ISO-3166 alpha-2 code (which is also the value ZaltaNix stores). The primary
/// set (US, CA, GB) floats to the top of the picker; every other country follows A→Z.
/// </summary>
public static class CountryData
{
    /// <summary>
    /// Code2 is the value Resolve returns and the code each picker option carries; Code3 is used
    /// only for matching in Resolve. Priority sorts ascending, so the default 999 puts every
    /// unmarked entry after the three given 1, 2 and 3 (United States, Canada, United Kingdom).
    /// Ties fall back to a case-insensitive ordinal comparison of Name, which orders by UTF-16 code
    /// unit, so an accented capital sorts after Z: Côte d'Ivoire lands after Czechia in
    /// AllCountries. Position in the array never affects picker order.
    /// </summary>
    public readonly record struct Country(string Code2, string Code3, string Name, int Priority = 999);

    // Alphabetical (by name) for the data table.
    private static readonly Country[] Alphabetical =
    {
        new("AF", "AFG", "Afghanistan"),        new("AL", "ALB", "Albania"),               new("DZ", "DZA", "Algeria"),
        new("AS", "ASM", "American Samoa"),     new("AD", "AND", "Andorra"),               new("AO", "AGO", "Angola"),
        new("AI", "AIA", "Anguilla"),           new("AQ", "ATA", "Antarctica"),            new("AG", "ATG", "Antigua and Barbuda"),
        new("AR", "ARG", "Argentina"),          new("AM", "ARM", "Armenia"),               new("AW", "ABW", "Aruba"),
        new("AU", "AUS", "Australia"),          new("AT", "AUT", "Austria"),               new("AZ", "AZE", "Azerbaijan"),
        new("BS", "BHS", "Bahamas"),            new("BH", "BHR", "Bahrain"),               new("BD", "BGD", "Bangladesh"),
        new("BB", "BRB", "Barbados"),           new("BY", "BLR", "Belarus"),               new("BE", "BEL", "Belgium"),
        new("BZ", "BLZ", "Belize"),             new("BJ", "BEN", "Benin"),                 new("BM", "BMU", "Bermuda"),
        new("BT", "BTN", "Bhutan"),             new("BO", "BOL", "Bolivia"),               new("BA", "BIH", "Bosnia and Herzegovina"),
        new("BW", "BWA", "Botswana"),           new("BR", "BRA", "Brazil"),                new("BN", "BRN", "Brunei"),
        new("BG", "BGR", "Bulgaria"),           new("BF", "BFA", "Burkina Faso"),          new("BI", "BDI", "Burundi"),
        new("CV", "CPV", "Cabo Verde"),         new("KH", "KHM", "Cambodia"),              new("CM", "CMR", "Cameroon"),
        new("CA", "CAN", "Canada", 2),          new("KY", "CYM", "Cayman Islands"),        new("CF", "CAF", "Central African Republic"),
        new("TD", "TCD", "Chad"),               new("CL", "CHL", "Chile"),                 new("CN", "CHN", "China"),
        new("CO", "COL", "Colombia"),           new("KM", "COM", "Comoros"),               new("CG", "COG", "Congo"),
        new("CD", "COD", "Congo (DRC)"),        new("CK", "COK", "Cook Islands"),          new("CR", "CRI", "Costa Rica"),
        new("CI", "CIV", "Côte d'Ivoire"),      new("HR", "HRV", "Croatia"),               new("CU", "CUB", "Cuba"),
        new("CW", "CUW", "Curaçao"),            new("CY", "CYP", "Cyprus"),                new("CZ", "CZE", "Czechia"),
        new("DK", "DNK", "Denmark"),            new("DJ", "DJI", "Djibouti"),              new("DM", "DMA", "Dominica"),
        new("DO", "DOM", "Dominican Republic"), new("EC", "ECU", "Ecuador"),               new("EG", "EGY", "Egypt"),
        new("SV", "SLV", "El Salvador"),        new("GQ", "GNQ", "Equatorial Guinea"),     new("ER", "ERI", "Eritrea"),
        new("EE", "EST", "Estonia"),            new("SZ", "SWZ", "Eswatini"),              new("ET", "ETH", "Ethiopia"),
        new("FK", "FLK", "Falkland Islands"),   new("FO", "FRO", "Faroe Islands"),         new("FJ", "FJI", "Fiji"),
        new("FI", "FIN", "Finland"),            new("FR", "FRA", "France"),                new("GF", "GUF", "French Guiana"),
        new("PF", "PYF", "French Polynesia"),   new("GA", "GAB", "Gabon"),                 new("GM", "GMB", "Gambia"),
        new("GE", "GEO", "Georgia"),            new("DE", "DEU", "Germany"),               new("GH", "GHA", "Ghana"),
        new("GI", "GIB", "Gibraltar"),          new("GR", "GRC", "Greece"),                new("GL", "GRL", "Greenland"),
        new("GD", "GRD", "Grenada"),            new("GP", "GLP", "Guadeloupe"),            new("GU", "GUM", "Guam"),
        new("GT", "GTM", "Guatemala"),          new("GG", "GGY", "Guernsey"),              new("GN", "GIN", "Guinea"),
        new("GW", "GNB", "Guinea-Bissau"),      new("GY", "GUY", "Guyana"),                new("HT", "HTI", "Haiti"),
        new("HN", "HND", "Honduras"),           new("HK", "HKG", "Hong Kong"),             new("HU", "HUN", "Hungary"),
        new("IS", "ISL", "Iceland"),            new("IN", "IND", "India"),                 new("ID", "IDN", "Indonesia"),
        new("IR", "IRN", "Iran"),               new("IQ", "IRQ", "Iraq"),                  new("IE", "IRL", "Ireland"),
        new("IM", "IMN", "Isle of Man"),        new("IL", "ISR", "Israel"),                new("IT", "ITA", "Italy"),
        new("JM", "JAM", "Jamaica"),            new("JP", "JPN", "Japan"),                 new("JE", "JEY", "Jersey"),
        new("JO", "JOR", "Jordan"),             new("KZ", "KAZ", "Kazakhstan"),            new("KE", "KEN", "Kenya"),
        new("KI", "KIR", "Kiribati"),           new("KP", "PRK", "North Korea"),           new("KR", "KOR", "South Korea"),
        new("KW", "KWT", "Kuwait"),             new("KG", "KGZ", "Kyrgyzstan"),            new("LA", "LAO", "Laos"),
        new("LV", "LVA", "Latvia"),             new("LB", "LBN", "Lebanon"),               new("LS", "LSO", "Lesotho"),
        new("LR", "LBR", "Liberia"),            new("LY", "LBY", "Libya"),                 new("LI", "LIE", "Liechtenstein"),
        new("LT", "LTU", "Lithuania"),          new("LU", "LUX", "Luxembourg"),            new("MO", "MAC", "Macao"),
        new("MG", "MDG", "Madagascar"),         new("MW", "MWI", "Malawi"),                new("MY", "MYS", "Malaysia"),
        new("MV", "MDV", "Maldives"),           new("ML", "MLI", "Mali"),                  new("MT", "MLT", "Malta"),
        new("MH", "MHL", "Marshall Islands"),   new("MQ", "MTQ", "Martinique"),            new("MR", "MRT", "Mauritania"),
        new("MU", "MUS", "Mauritius"),          new("YT", "MYT", "Mayotte"),               new("MX", "MEX", "Mexico"),
        new("FM", "FSM", "Micronesia"),         new("MD", "MDA", "Moldova"),               new("MC", "MCO", "Monaco"),
        new("MN", "MNG", "Mongolia"),           new("ME", "MNE", "Montenegro"),            new("MS", "MSR", "Montserrat"),
        new("MA", "MAR", "Morocco"),            new("MZ", "MOZ", "Mozambique"),            new("MM", "MMR", "Myanmar"),
        new("NA", "NAM", "Namibia"),            new("NR", "NRU", "Nauru"),                 new("NP", "NPL", "Nepal"),
        new("NL", "NLD", "Netherlands"),        new("NC", "NCL", "New Caledonia"),         new("NZ", "NZL", "New Zealand"),
        new("NI", "NIC", "Nicaragua"),          new("NE", "NER", "Niger"),                 new("NG", "NGA", "Nigeria"),
        new("NU", "NIU", "Niue"),               new("NF", "NFK", "Norfolk Island"),        new("MK", "MKD", "North Macedonia"),
        new("MP", "MNP", "Northern Mariana Islands"), new("NO", "NOR", "Norway"),         new("OM", "OMN", "Oman"),
        new("PK", "PAK", "Pakistan"),           new("PW", "PLW", "Palau"),                 new("PS", "PSE", "Palestine"),
        new("PA", "PAN", "Panama"),             new("PG", "PNG", "Papua New Guinea"),      new("PY", "PRY", "Paraguay"),
        new("PE", "PER", "Peru"),               new("PH", "PHL", "Philippines"),           new("PL", "POL", "Poland"),
        new("PT", "PRT", "Portugal"),           new("PR", "PRI", "Puerto Rico"),           new("QA", "QAT", "Qatar"),
        new("RE", "REU", "Réunion"),            new("RO", "ROU", "Romania"),               new("RU", "RUS", "Russia"),
        new("RW", "RWA", "Rwanda"),             new("BL", "BLM", "Saint Barthélemy"),      new("SH", "SHN", "Saint Helena"),
        new("KN", "KNA", "Saint Kitts and Nevis"), new("LC", "LCA", "Saint Lucia"),        new("MF", "MAF", "Saint Martin"),
        new("PM", "SPM", "Saint Pierre and Miquelon"), new("VC", "VCT", "Saint Vincent and the Grenadines"),
        new("WS", "WSM", "Samoa"),              new("SM", "SMR", "San Marino"),            new("ST", "STP", "São Tomé and Príncipe"),
        new("SA", "SAU", "Saudi Arabia"),       new("SN", "SEN", "Senegal"),               new("RS", "SRB", "Serbia"),
        new("SC", "SYC", "Seychelles"),         new("SL", "SLE", "Sierra Leone"),          new("SG", "SGP", "Singapore"),
        new("SX", "SXM", "Sint Maarten"),       new("SK", "SVK", "Slovakia"),              new("SI", "SVN", "Slovenia"),
        new("SB", "SLB", "Solomon Islands"),    new("SO", "SOM", "Somalia"),               new("ZA", "ZAF", "South Africa"),
        new("SS", "SSD", "South Sudan"),        new("ES", "ESP", "Spain"),                 new("LK", "LKA", "Sri Lanka"),
        new("SD", "SDN", "Sudan"),              new("SR", "SUR", "Suriname"),              new("SE", "SWE", "Sweden"),
        new("CH", "CHE", "Switzerland"),        new("SY", "SYR", "Syria"),                 new("TW", "TWN", "Taiwan"),
        new("TJ", "TJK", "Tajikistan"),         new("TZ", "TZA", "Tanzania"),              new("TH", "THA", "Thailand"),
        new("TL", "TLS", "Timor-Leste"),        new("TG", "TGO", "Togo"),                  new("TK", "TKL", "Tokelau"),
        new("TO", "TON", "Tonga"),              new("TT", "TTO", "Trinidad and Tobago"),   new("TN", "TUN", "Tunisia"),
        new("TR", "TUR", "Turkey"),             new("TM", "TKM", "Turkmenistan"),          new("TC", "TCA", "Turks and Caicos Islands"),
        new("TV", "TUV", "Tuvalu"),             new("UG", "UGA", "Uganda"),                new("UA", "UKR", "Ukraine"),
        new("AE", "ARE", "United Arab Emirates"), new("GB", "GBR", "United Kingdom", 3),
        new("US", "USA", "United States", 1),   new("UY", "URY", "Uruguay"),               new("UZ", "UZB", "Uzbekistan"),
        new("VU", "VUT", "Vanuatu"),            new("VA", "VAT", "Vatican City"),          new("VE", "VEN", "Venezuela"),
        new("VN", "VNM", "Vietnam"),            new("VG", "VGB", "Virgin Islands (British)"), new("VI", "VIR", "Virgin Islands (U.S.)"),
        new("WF", "WLF", "Wallis and Futuna"),  new("EH", "ESH", "Western Sahara"),        new("YE", "YEM", "Yemen"),
        new("ZM", "ZMB", "Zambia"),             new("ZW", "ZWE", "Zimbabwe")
    };

    /// <summary>Primary set first (United States, Canada, United Kingdom), then Alphabetical.</summary>
    public static IReadOnlyList<Country> AllCountries { get; } = Alphabetical
        .OrderBy(c => c.Priority)
        .ThenBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
        .ToArray();

    /// <summary>ComboBox options: leading "None" (clears the geo code) followed by all countries.</summary>
    public static IReadOnlyList<GeoCodeOption> PickerItems { get; } =
        new GeoCodeOption[] { new(Code: "", Name: "None") }
            .Concat(AllCountries.Select(c => new GeoCodeOption(c.Code2, c.Name)))
            .ToArray();

    /// <summary>
    /// Folds any stored form (ISO-3166 alpha-2, alpha-3, or a full country name) down to the
    /// canonical alpha-2 value, or returns the input unchanged when it isn't recognized — so
    /// free-text codes the agent entered by hand are never mangled. A blank input folds to "None".
    /// </summary>
    public static string Resolve(string? input)
    {
        // A null input and an all-whitespace input both become the empty string here. Trimming
        // also means any text handed back later comes without surrounding spaces: "  TX " returns
        // "TX".
        var raw = input?.Trim() ?? "";
        // Blank input gives back the same empty code that the picker's None entry carries, so a
        // blank stored value selects None.
        if (raw.Length == 0) return "";
        // The upper-cased copy is used only for the code checks, which are exact ordinal
        // comparisons against the upper-case codes in the table. The name check below uses raw
        // because that comparison already ignores case.
        var upper = raw.ToUpperInvariant();

        // Walks the array in declaration order and returns at the first entry that matches,
        // checking that entry's codes before its name. Nothing is cached, so each call may scan
        // the whole table.
        foreach (var c in Alphabetical)
        {
            // Both code forms fold to alpha-2 whatever case was typed: "gbr" upper-cases to "GBR",
            // matches the United Kingdom's Code3 and returns "GB". Any two-letter text that equals
            // an alpha-2 code folds too, whatever it was meant as, so "de" comes back as "DE".
            if (c.Code2 == upper || c.Code3 == upper) return c.Code2;
            // A name must match exactly apart from letter case, accents included. "united states"
            // returns "US", but "Cote d'Ivoire" without the circumflex matches nothing and falls
            // through to be returned as typed.
            if (c.Name.Equals(raw, StringComparison.OrdinalIgnoreCase)) return c.Code2;
        }
        // Unrecognized text comes back trimmed but in its original case, so "tx" stays "tx". A
        // recognized value, by contrast, always comes back as an upper-case alpha-2 code.
        return raw; // free code (state abbreviation, numerical, or arbitrary text) — keep as typed
    }
}
