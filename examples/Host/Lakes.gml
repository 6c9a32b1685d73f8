<?xml version="1.0" encoding="utf-8"?>
<gml:FeatureCollection xmlns:gml="http://www.opengis.net/gml" xmlns:app="urn:example">
  <gml:featureMember><app:lake><app:shape><gml:Polygon><gml:outerBoundaryIs><gml:LinearRing>
    <gml:coordinates>4.8,50.8 5.6,50.8 5.6,51.4 4.8,51.4 4.8,50.8</gml:coordinates>
  </gml:LinearRing></gml:outerBoundaryIs></gml:Polygon></app:shape></app:lake></gml:featureMember>
  <gml:featureMember><app:road><app:route><gml:LineString>
    <gml:coordinates>4.6,50.6 6.4,51.8</gml:coordinates>
  </gml:LineString></app:route></app:road></gml:featureMember>
  <gml:featureMember><app:town><app:at><gml:Point><gml:coordinates>6.0,51.0</gml:coordinates></gml:Point></app:at></app:town></gml:featureMember>
</gml:FeatureCollection>
