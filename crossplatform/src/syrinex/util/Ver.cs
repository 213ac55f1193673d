/*
 * Version and program identity constants. VER_DECORATED_STRING is a separate literal, "2.21", not
 * built from the numbers.
 */
using System;

namespace syrinex.util
{
public static class Ver
{
    public const Int32 VER_MAJOR = 2;
    public const Int32 VER_MINOR = 21;
    public const Int32 VER_PATCH = 0;

    /// <summary>
    /// Must be edited by hand whenever VER_MAJOR or VER_MINOR changes.
    /// </summary>
    public const String VER_DECORATED_STRING = "2.21";

    public const Int32 COPYRIGHT_YEAR = 2024;
    public const String PROGRAM_NAME = "TotalSync";
    public const String PROGRAM_URL = "www.program.example";
    public const String WIKI_URL = "https://community.program.example/docs/";
}
}
