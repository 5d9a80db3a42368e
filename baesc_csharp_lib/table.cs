/*
 * Reads a tab-separated text file into rows of trimmed strings, dropping empty cells so later
 * cells shift left within their row. Callers read cells through getElement and a row's non-empty
 * cell count through getNCalReps.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace baesc_csharp_lib 
{
    public class table
    {
        public int  nRow;
        public int  nCol;
        private const int  BUFFER_LENGTH        = 5000;
        private List<List<string>>   element;

        /// <summary>
        /// Returns -1 if the file is missing, otherwise 0; earlier contents are cleared first.
        /// </summary>
        public int read(string filename)
        {
            nRow=0;
            element.Clear();
            string line;
                FileInfo theSourceFile = new FileInfo(filename);
                if (!theSourceFile.Exists) {
                    return -1;
                }
                TextReader fpin = theSourceFile.OpenText();
                line = fpin.ReadLine();
                string[] cells = new string[BUFFER_LENGTH];

                while(line!=null)
                {
                    ++nRow;
                    // nCol ends as the last line's cell count, empty cells included.
                    nCol = Regex.Matches(line,"\t").Count+1;
                    cells = line.Split('\t');
                    string temp;
                    List<string> theList = new List<string>();

                    for(int i=0;i<nCol;i++)
                    {
                        temp = Regex.Replace(cells[i], @"^\s+","");
                        temp = Regex.Replace(temp, @"\s+$","");
                        if (temp.Length != 0) {
                            theList.Add(temp);
                        }
                    }
                    element.Add(theList);
                    line = fpin.ReadLine();
                }
                
                fpin.Close();
                return  0;
        }

        /// <summary>
        /// Returns null rather than throwing when the row or column is past the end.
        /// </summary>
        public string getElement(int i, int j)
        {
            if (i >= element.Count || j >= element[i].Count) {
            return null;
            }
            return element[i][j];
        }

        /// <summary>
        /// Returns -1 for a missing row.
        /// </summary>
        public int getNCalReps(int i) {
            if (element.Count <= i) {
                return -1;
            }
            return element[i].Count;
        }

        public table()
        {
            element = new List<List<string>>();
        }
    }
}
