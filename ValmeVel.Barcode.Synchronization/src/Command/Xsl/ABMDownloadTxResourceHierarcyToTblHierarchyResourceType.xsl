<?xml version="1.0" encoding="utf-8"?>
<!--
  Second step of the download hierarchy: flattens the rt tree into one row per resource type, with
  the nested-set numbers the device searches type hierarchies by (every descendant's ileft and
  iright lie between its ancestor's) and, as the base type, the ancestor-or-self that sits directly
  under the tree's root (empty for the root itself).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:template match="/hierarchy">
    <rows>
      <xsl:for-each select="//rt">
        <xsl:variable name="left" select="1 + count(ancestor::rt) + 2 * count(preceding::rt)"/>
        <row>
          <sguidtype><xsl:value-of select="@guid"/></sguidtype>
          <sbaseguidtype><xsl:value-of select="ancestor-or-self::rt[count(ancestor::rt) = 1]/@guid"/></sbaseguidtype>
          <ileft><xsl:value-of select="$left"/></ileft>
          <iright><xsl:value-of select="$left + 2 * count(descendant::rt) + 1"/></iright>
        </row>
      </xsl:for-each>
    </rows>
  </xsl:template>
</xsl:stylesheet>
