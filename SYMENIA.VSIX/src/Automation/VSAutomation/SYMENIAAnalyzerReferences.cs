/*
 * Exposes an analyzer reference collection to DTE automation, tied to the project automation
 * object passed in at construction. DTE, Parent and ContainingProject all forward to that owner,
 * so callers walking up the automation tree reach the same project object. Count reports zero
 * regardless of the project's contents.
 */
using EnvDTE;
using VSLangProj140;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.Automation.VSAutomation
{
    /// <summary>
    /// Implmentation of VSLangProj140.AnalyzerReferences
    /// </summary>
    [ComVisible(true)]
    public class SYMENIAAnalyzerReferences : AnalyzerReferences
    {
        /// <summary>
        /// Set once in the constructor; every navigation property reads through it, so it must be
        /// non-null before any of them is used.
        /// </summary>
        private readonly OASVSVSProject _oavsProject;

        public SYMENIAAnalyzerReferences(OASVSVSProject oavsProject)
        {
            _oavsProject = oavsProject;
        }

        public void Add(string bstrPath)
        {
            throw new NotImplementedException();
        }

        public string Item(object index)
        {
            throw new NotImplementedException();
        }

        public void Remove(string bstrPath)
        {
            throw new NotImplementedException();
        }

        public DTE DTE => _oavsProject.DTE;

        public object Parent => _oavsProject;

        public EnvDTE.Project ContainingProject => _oavsProject.Project;

        public int Count => 0;

        IEnumerator AnalyzerReferences.GetEnumerator()
        {
            throw new NotImplementedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotImplementedException();
        }
    }
}
