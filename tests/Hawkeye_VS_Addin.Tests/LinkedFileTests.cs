/*
 * Checks CodeWindowContextMenuCommands.GetLinkedFile on empty files in a fresh temporary folder. A
 * .h and a .cpp of the same name point to each other. A .hpp without a partner gives an empty
 * string, and so does a .cs that sits beside a .h and a .cpp of its name. The folder is deleted at
 * the end.
 */
using System.IO;
using CommandCodeWindowContextMenu;
using Xunit;

namespace Hawkeye_VS_Addin.Tests
{
    public class LinkedFileTests
    {
        [Fact]
        public void TheLinkedFileIsTheCounterpartBesideIt()
        {
            string folder = Directory.CreateTempSubdirectory("hawkeye-linked-").FullName;
            string header = Path.Combine(folder, "Widget.h");
            string source = Path.Combine(folder, "Widget.cpp");
            string alone = Path.Combine(folder, "Alone.hpp");
            foreach (string file in new[] { header, source, alone, Path.Combine(folder, "Widget.cs") })
            {
                File.WriteAllText(file, string.Empty);
            }

            Assert.Equal(source, CodeWindowContextMenuCommands.GetLinkedFile(header));
            Assert.Equal(header, CodeWindowContextMenuCommands.GetLinkedFile(source));
            Assert.Equal(string.Empty, CodeWindowContextMenuCommands.GetLinkedFile(alone));
            Assert.Equal(string.Empty, CodeWindowContextMenuCommands.GetLinkedFile(Path.Combine(folder, "Widget.cs")));
            Directory.Delete(folder, true);
        }
    }
}
