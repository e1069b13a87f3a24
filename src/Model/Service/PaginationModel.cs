namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// Service result of a paged list: Data and Pagination carry serialized text.
    /// </summary>
    public class OutputPaginationModel
    {
        public string Status { get; set; }
        public object Data { get; set; }
        public string Message { get; set; }
        public string Pagination { get; set; }
    }

    /// <summary>
    /// Paged list request: whose rows, which page and which sort (a tblM_Setting_Sort ID).
    /// </summary>
    public class PageFilterSortModel
    {
        public string UserID { get; set; }
        public PaginationModel Pagination { get; set; }
        public string Sort { get; set; }
    }

    /// <summary>
    /// Page size, page number (from 1) and the number of pages.
    /// </summary>
    public class PaginationModel
    {
        public int Limit { get; set; }
        public int Page { get; set; }
        public int TotalPage { get; set; }
    }
}
