namespace evmetor.Languages
{
    /// <summary>The About window's texts.</summary>
    internal static class Strings
    {
        public const string Form_About_Copyright = "Copyright: ";
        public const string Form_About_WebPage = "https://www.project.example/";
        /// <summary>Mail address, version and copyright.</summary>
        public const string Form_About_MailTo = "mailto:{0}?subject=Program%20{1}&body={2}";
        /// <summary>
        /// The GNU GPL version 3 or later notice, with blank lines between its three paragraphs.
        /// </summary>
        public const string Form_About_GNU = "This program is free software: you can redistribute it and/or modify it under the terms of the GNU General Public License as published by the Free Software Foundation, either version 3 of the License, or (at your option) any later version.\r\n\r\nThis program is distributed in the hope that it will be useful, but WITHOUT ANY WARRANTY; without even the implied warranty of MERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE. See the GNU General Public License for more details.\r\n\r\nYou should have received a copy of the GNU General Public License along with this program. If not, see <https://www.gnu.org/licenses/>.";
    }
}
