/*
 * Checks SolutionProjects.GetLocations on paths alone; the folders are never created, as it only
 * works with the path strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Hawkeye_VS_Addin;
using Xunit;

namespace Hawkeye_VS_Addin.Tests
{
    public class SolutionProjectsTests
    {
        [Fact]
        public void LocationsAreTheRootFoldersWithTheExtensionsBelowThem()
        {
            string root = Path.Combine(Path.GetTempPath(), "proj");
            string Under(params string[] parts) => Path.Combine(new[] { root }.Concat(parts).ToArray());

            List<LocationInfo> locations = SolutionProjects.GetLocations(new List<string>
            {
                Under("src", "deep", "A.CPP"),
                Under("src", "A.h"),
                Under("src", "B.cpp"),
                Under("src2", "C.cs"),
                Under("src2", "Makefile"),
            });

            // src\deep folds into src, and src2 stays separate even though its name starts with
            // src. A.CPP adds .cpp, lowercased, before .h; Makefile adds nothing.
            Assert.Equal(new[] { Under("src"), Under("src2") }, locations.Select(location => location.m_path));
            Assert.Equal(new[] { ".cpp", ".h" }, locations[0].m_extensions);
            Assert.Equal(new[] { ".cs" }, locations[1].m_extensions);
        }
    }
}
