<?xml version="1.0" encoding="utf-8"?>
<!-- Flattens the shipment XML into the text that Communicator sends to the GLS Unibox: for each
     parcel record (a child of the document element) the opening marker, each field element in
     document order as name:value|, and the closing marker. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <GLS>
      <xsl:for-each select="/*/*">
        <xsl:text>\\\\\GLS\\\\\</xsl:text>
        <xsl:for-each select="*">
          <xsl:value-of select="concat(name(), ':', ., '|')"/>
        </xsl:for-each>
        <xsl:text>/////GLS/////</xsl:text>
      </xsl:for-each>
    </GLS>
  </xsl:template>
</xsl:stylesheet>
