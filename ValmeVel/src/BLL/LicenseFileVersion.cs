namespace ValmeVel.BLL
{
    using System;

    /// <summary>
    /// Class representing an Brareza license file version or version range.
    /// </summary>
    public class LicenseFileVersion
    {
        public bool IsValid { get; private set; }
        public bool IsVersionRange { get; private set; }
        public string LowerBound { get; private set; }
        public string UpperBound { get; private set; }
        public string VersionString { get; private set; }

        /// <summary>
        /// Creates a LicenseFileVersion from a specified version or version range string.
        /// </summary>
        /// <param name="versionString">A string specifying a version or version range.</param>
        public LicenseFileVersion(string versionString)
        {
            // Null throws ArgumentNullException and empty throws ArgumentOutOfRangeException.
            // Other bad formats do not throw here but leave IsValid false.
            if (versionString == null)
            {
                throw new ArgumentNullException("versionString");
            }

            if (versionString.Length == 0)
            {
                throw new ArgumentOutOfRangeException("versionString");
            }

            IsVersionRange = false;
            IsValid = false;
            VersionString = versionString;

            // A single hyphen marks a range. Empty pieces are dropped, so "7.5-" gives one bound,
            // stays not a range and not valid.
            if (versionString.Contains("-"))
            {
                // Rough estimate of valid version range format...
                //   #.#.#.#-#.#.#.#
                string[] bounds = versionString.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                // Three or more pieces, as in "1-2-3", leave IsVersionRange and IsValid false.
                if (2 == bounds.Length)
                {
                    IsVersionRange = true;
                    LowerBound = bounds[0].Trim();
                    UpperBound = bounds[1].Trim();

                    // Make versions in all upper-lower bound ranges are specified with 4 version components (4 for current product)...
                    IsValid = validateVersionComponents(LowerBound, 4) && validateVersionComponents(UpperBound, 4);
                }
            }
            else
            {
                // Rough estimate of valid version format...
                //   #.#
                IsValid = validateVersionComponents(versionString, 2);
            }
        }

        /// <summary>
        /// Compares the version component [assumed to be in the target instance] to that of the specified argument.
        /// </summary>
        /// <param name="that">Specifies the version string to be compared with.</param>
        /// <returns>an integral value indicating the relationship between the two instances' version strings:
        ///    Less than zero — The version component in this instance is less than the version component in the specified argument.
        ///    Zero — The version component in the specified argument and the version component in this instance are equal.
        ///    Greater than zero — The version component in this instance is greater than the version component in the specified argument.
        /// </returns>
        public int Compare(string that)
        {
            // This instance is compared as the first argument, so a positive result means this
            // version is greater than "that".
            return Compare(VersionString, that);
        }

        /// <summary>
        /// Compares the specified version component with another specified version component.
        /// </summary>
        /// <param name="version1">A version.</param>
        /// <param name="version2">Another version.</param>
        /// <returns>an integral value indicating the relationship of the first argument's version string to the second argument's version string:
        ///    Less than zero – The first version string is less than the second version string.
        ///    Zero – the first version string and second version string are equal.
        ///    Greater than zero – the first version string is greater than the second version string.
        /// </returns>
        public static int Compare(string version1, string version2)
        {
            // Each part must parse as an int, so "1.x" or an empty part throws FormatException
            // rather than comparing as unequal.
            int[] ver1VersionComponents = Array.ConvertAll<string, int>(
                version1.Split('.'),
                s => int.Parse(s)
            );

            int[] ver2VersionComponents = Array.ConvertAll<string, int>(
                version2.Split('.'),
                s => int.Parse(s)
            );

            int numberOfVersionComponents = Math.Max(ver1VersionComponents.Length, ver2VersionComponents.Length);
            for (int i = 0; i < numberOfVersionComponents; i++)
            {
                int ver1VersionComponent = (i < ver1VersionComponents.Length) ? ver1VersionComponents[i] : 0;
                int ver2VersionComponent = (i < ver2VersionComponents.Length) ? ver2VersionComponents[i] : 0;
                if (ver1VersionComponent < ver2VersionComponent)
                {
                    return -1;
                }
                else if (ver1VersionComponent > ver2VersionComponent)
                {
                    return 1;
                }
            }

            // If we get here, versions are equal...
            return 0;
        }

        /// <summary>
        /// Determines if the target instance's version range includes the version string argument.
        /// </summary>
        /// <param name="version">The version to be checked.</param>
        /// <returns>true, if the version string argument is within the target instance's version range.</returns>
        public bool IsInRange(string version)
        {
            bool isInsideLowerBound = (Compare(version, LowerBound) >= 0);
            bool isInsideUpperBound = (Compare(version, UpperBound) <= 0);
            return isInsideLowerBound && isInsideUpperBound;
        }

        /// <summary>
        /// This helper method verifies that the specified versionString has the specified requiredNumberOfVersionComponents.
        /// </summary>
        /// <param name="versionString">Version string to be validated.</param>
        /// <param name="requiredNumberOfVersionComponents">Number of versions components the specified versionString must
        /// have, to pass validation.</param>
        /// <returns>true, if the specified versionString has the specified requiredNumberOfVersionComponents.</returns>
        private bool validateVersionComponents(
            string versionString, 
            int requiredNumberOfVersionComponents)
        {
            // This function converts "a.b.c.d" to four int's a, b, c, and d...
            int[] versionComponents = Array.ConvertAll<string, int>(
                versionString.Split('.'),
                s => int.Parse(s)
            );

            // A part that is not a number throws from int.Parse instead of returning false, so the
            // constructor can throw FormatException.
            return versionComponents.Length == requiredNumberOfVersionComponents;
        }
    }
}
