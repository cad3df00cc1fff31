/*
 * Pairs a data source field name with a field name.
 */
using EldeNo.Model.Card.CardItems;

namespace EldeNo.Model.BrarariaPage.ListPage;

public struct ModelIdentifier
{
    public string DataSourceFieldName { get; set; }
    public string FieldName { get; set; }
}
