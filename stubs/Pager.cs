// Replacement for JW.Pager (not served), written from InfoClass's calls: the page numbers to show and
// the items of the current page, for totalItems split into pages of pageSize.
using System;

namespace JW
{
    public class Pager
    {
        public int CurrentPage { get; }
        public int StartPage { get; }
        public int EndPage { get; }
        public int StartIndex { get; }
        public int EndIndex { get; }

        public Pager(int totalItems, int currentPage, int pageSize, int maxPages)
        {
            int totalPages = Math.Max(1, (totalItems + pageSize - 1) / pageSize);
            CurrentPage = Math.Clamp(currentPage, 1, totalPages);
            StartPage = Math.Clamp(CurrentPage - maxPages / 2, 1, Math.Max(1, totalPages - maxPages + 1));
            EndPage = Math.Min(totalPages, StartPage + maxPages - 1);
            StartIndex = (CurrentPage - 1) * pageSize;
            EndIndex = Math.Min(StartIndex + pageSize, totalItems) - 1;
        }
    }
}
