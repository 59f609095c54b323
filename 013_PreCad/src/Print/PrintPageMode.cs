namespace PreCad.Print;

/// <summary>
/// Which pages a print job covers.
/// </summary>
enum PrintPageMode
{
    //　0 : Current Page only
    CurrentPage,
    //  1  : All pages
    AllPages,
    // 2 : Selected pages
    SelectedPages,
}
