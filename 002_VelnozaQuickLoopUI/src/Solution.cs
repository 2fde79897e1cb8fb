/*
 * Bundles projects with their source file and, at construction, copies each project's Properties
 * table into ProjectProperties at the same index, so ProjectProperties[i] belongs to Projects[i].
 */
using System;
using System.Data;

namespace Velnoza.QuickLoop.UI
{
    public class Solution
    {
        Project[] projects;
        String sourceFile;

        DataTable[] projectProperties;

        public Solution(Project[] projects, String sourceFile)
        {
            this.projects = projects;
            this.sourceFile = sourceFile;
            // A null projects array throws here.
            projectProperties = new DataTable[projects.Length];
            ConcatAllProjectProperties();
        }
        /// <summary>
        /// Runs only from the constructor; the array is not refilled later.
        /// </summary>
        void ConcatAllProjectProperties()
        {
            for(int i = 0; i < projects.Length;i++)
            {
                projectProperties[i] = projects[i].Properties;
            }
        }
        



        public Project[] Projects
        {
            get { return projects; }
        }

        public String SourceFile
        {
            get { return sourceFile; }
        }

        public DataTable[] ProjectProperties
        {
            get { return projectProperties; }
        }

    }
}
