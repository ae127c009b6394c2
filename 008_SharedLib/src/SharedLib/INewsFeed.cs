namespace SharedLib
{
    using System;

    public interface INewsFeed
    {
        string Data { get; set; }
        string Title { get; set; }
        DateTime Date { get; set; }
        DateTime StartDate { get; set; }
        DateTime EndDate { get; set; }
        Uri Uri { get; }
        string Url { get; set; }
        bool IsSyndicationSource { get; }
        bool IsMedia { get; }
    }
}
