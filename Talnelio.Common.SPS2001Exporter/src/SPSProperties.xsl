<?xml version="1.0" encoding="utf-8"?>
<!-- The workspace's property definitions (a SEARCH of its schema) as the export's properties:
     <properties><property id="full name" title="..." type="Text|DateTime|Boolean|Number|Choice|MultipleChoice"
     required="true|false" restricted="true|false"><choices><choice/></choices></property></properties>. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:a="DAV:" xmlns:c="xml:"
    xmlns:o="urn:schemas-microsoft-com:office:office" xmlns:g="urn:schemas-microsoft-com:xml-data"
    xmlns:t="urn:schemas-microsoft-com:datatypes" xmlns:x="urn:schemas-microsoft-com:exch-data:"
    xmlns:e="urn:schemas-microsoft-com:publishing:" exclude-result-prefixes="a c o g t x e">
  <xsl:output method="xml" indent="no" omit-xml-declaration="yes"/>
  <xsl:template match="/">
    <properties>
      <xsl:for-each select="a:multistatus/a:response/a:propstat/a:prop[a:contentclass = 'urn:content-classes:propertydef']">
        <xsl:variable name="multi" select="x:ismultivalued = '1' or x:ismultivalued = 'true'"/>
        <property id="{g:name}">
          <xsl:attribute name="title">
            <xsl:choose>
              <xsl:when test="string(o:Title)"><xsl:value-of select="o:Title"/></xsl:when>
              <xsl:otherwise><xsl:value-of select="a:displayname"/></xsl:otherwise>
            </xsl:choose>
          </xsl:attribute>
          <xsl:attribute name="type">
            <xsl:choose>
              <xsl:when test="$multi">MultipleChoice</xsl:when>
              <xsl:when test="e:dictionaryvalues">Choice</xsl:when>
              <xsl:when test="starts-with(t:type, 'dateTime')">DateTime</xsl:when>
              <xsl:when test="t:type = 'boolean'">Boolean</xsl:when>
              <xsl:when test="t:type = 'int' or t:type = 'i4' or t:type = 'float' or t:type = 'r8'">Number</xsl:when>
              <xsl:otherwise>Text</xsl:otherwise>
            </xsl:choose>
          </xsl:attribute>
          <xsl:attribute name="required"><xsl:value-of select="x:isrequired = '1' or x:isrequired = 'true'"/></xsl:attribute>
          <xsl:attribute name="restricted"><xsl:value-of select="e:isrestricted = '1' or e:isrestricted = 'true'"/></xsl:attribute>
          <xsl:if test="e:dictionaryvalues">
            <choices>
              <xsl:for-each select="e:dictionaryvalues/c:v | e:dictionaryvalues[not(c:v)]">
                <choice><xsl:value-of select="."/></choice>
              </xsl:for-each>
            </choices>
          </xsl:if>
        </property>
      </xsl:for-each>
    </properties>
  </xsl:template>
</xsl:stylesheet>
