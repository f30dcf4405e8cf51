namespace pa
{
    /// <summary>
    /// The program's own hidden strings. Their text and its decoder are not part of this source, so
    /// each accessor returns a placeholder: its own name. Two different accessors therefore never
    /// give the same text, and none of them occurs inside a number.
    /// </summary>
    public static class StringResources
    {
        public static string GetText10() => nameof(GetText10);
        public static string GetText11() => nameof(GetText11);
        public static string GetText12() => nameof(GetText12);
        public static string GetText13() => nameof(GetText13);
        public static string GetText14() => nameof(GetText14);
        public static string GetText15() => nameof(GetText15);
        public static string GetText16() => nameof(GetText16);
        public static string GetText17() => nameof(GetText17);
        public static string GetText18() => nameof(GetText18);
        public static string GetText19() => nameof(GetText19);
        public static string GetText20() => nameof(GetText20);
        public static string GetText21() => nameof(GetText21);
        public static string GetText22() => nameof(GetText22);
        public static string GetText23() => nameof(GetText23);
        public static string GetText24() => nameof(GetText24);
        public static string GetText25() => nameof(GetText25);
        public static string GetText26() => nameof(GetText26);
        public static string GetText27() => nameof(GetText27);
        public static string GetText28() => nameof(GetText28);
        public static string GetText29() => nameof(GetText29);
        public static string GetText30() => nameof(GetText30);
        public static string GetText91() => nameof(GetText91);
        public static string GetText189() => nameof(GetText189);
        public static string GetText190() => nameof(GetText190);
    }
}
