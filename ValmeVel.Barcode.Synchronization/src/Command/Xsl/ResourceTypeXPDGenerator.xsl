<?xml version="1.0" encoding="utf-8"?>
<!--
  Builds the device's view and edit screens of one resource type from its download template
  (rt with name, dcs/dc/cs/c and as/a): one XPD with the presentations View_<type> (ViewState) and
  Edit_<type> (EditState), each with the template menu. The first tab holds the name and the
  associations, every other tab one data class, its BindingSource in the tab's Tag. Controls are
  named as the states look them up:
  DC_<dataclass>_<column>, DC_<dataclass>_nudRows, _pnlFields, _Validator and A_<association>_value;
  the ownership classes show a grid (DC_<dataclass>_grid), and the edit screen checks each typed-in
  column, the name and the shares with <name>_ValidatorProxy.
  Parameters: Platform (the device's ClientPlatform number; 2, the console control, takes the
  desktop System.Windows.Forms), HideSystemNumber, HideCostCenterAssociation, HideOwnerAssociations.
-->
<xsl:stylesheet version="1.0"
    xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:bm="FenriNor.Forms"
    xmlns:bmv="FenriNor.Forms.Validation[FenriNor.Forms]"
    xmlns:ab="Brareza.Barcoder[Barcoder]"
    xmlns:ctrl="Brareza.Barcoder.Controls[Barcoder]"
    xmlns:string="Brareza.Barcoder.Properties.Resources[Barcoder]"
    exclude-result-prefixes="xsl">
  <xsl:output method="xml" indent="no" encoding="utf-8"/>

  <xsl:param name="Platform" select="2"/>
  <xsl:param name="HideSystemNumber" select="false()"/>
  <xsl:param name="HideCostCenterAssociation" select="false()"/>
  <xsl:param name="HideOwnerAssociations" select="false()"/>

  <xsl:variable name="swf">
    <xsl:choose>
      <xsl:when test="$Platform = 2">System.Windows.Forms[,2.0.0.0,,b77a5c561934e089]</xsl:when>
      <xsl:otherwise>System.Windows.Forms[,2.0.0.0,,969db8053d3322ac]</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>

  <!-- The client's Identity data class (its c1 is the system number), Barcode data class (its c1 is the barcode) and owner and cost center associations. -->
  <xsl:variable name="identity" select="'cfbb6c2e-5240-4cf5-a764-868a44df708b'"/>
  <xsl:variable name="barcode" select="'304d685b-9f1a-47c8-bc94-ea9dd69634b3'"/>
  <xsl:variable name="userOwners" select="'ed35a8d1-bf60-4771-9dde-092c146c485a'"/>
  <xsl:variable name="departmentOwners" select="'1466e770-4413-4517-a89d-6599b8a7f144'"/>
  <xsl:variable name="costCenter" select="'9bc22d17-c0cf-45d5-9a8f-d62bbafd955d'"/>
  <!-- The ownership data classes (owner details and cost center shares): a grid of owner (c1) and
       percentage (c2) rows instead of one row's fields. -->
  <xsl:variable name="ownershipDetails" select="'0cd0318b-ad51-4d38-8ea3-2612d12189de'"/>
  <xsl:variable name="ownershipCostCenter" select="'4aafad02-4ef3-48ef-82e6-6822a82f8da5'"/>

  <xsl:template match="/rt">
    <bm:Presentation>
      <ab:ViewState Name="View_{@guid}">
        <xsl:call-template name="screen">
          <xsl:with-param name="edit" select="false()"/>
        </xsl:call-template>
      </ab:ViewState>
      <ab:EditState Name="Edit_{@guid}">
        <xsl:call-template name="screen">
          <xsl:with-param name="edit" select="true()"/>
        </xsl:call-template>
      </ab:EditState>
    </bm:Presentation>
  </xsl:template>

  <xsl:template name="screen">
    <xsl:param name="edit"/>
    <xsl:variable name="associations" select="as/a[not($HideOwnerAssociations and (@guid = $userOwners or @guid = $departmentOwners)) and not($HideCostCenterAssociation and @guid = $costCenter)]"/>
    <bm:Display.Controls>
      <bm:TabControl Name="tabDataClasses" Dock="Fill" SelectedIndexChanged="Tab_SelectedIndexChanged">
        <xsl:if test="$edit">
          <xsl:attribute name="Selecting">Tab_Selecting</xsl:attribute>
        </xsl:if>
        <bm:TabControl.TabPages>
          <xsl:element name="swf:TabPage" namespace="{$swf}">
            <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
            <xsl:attribute name="AutoScroll">true</xsl:attribute>
            <bm:TabPage.Controls>
              <bm:Label Text="#string:AssetScan_Caption_Name" AutoSize="true" bm:Margin="4,4,4,0"/>
              <xsl:choose>
                <xsl:when test="$edit">
                  <ctrl:DirectScanTextBox Name="txtName" bm:Size="FillWidth" bm:Margin="4,2,4,0">
                    <ctrl:DirectScanTextBox.DataBindings>
                      <bm:BindingProxy Property="Text" DataSource="!Resource.Name" DataMember="Value"/>
                    </ctrl:DirectScanTextBox.DataBindings>
                  </ctrl:DirectScanTextBox>
                </xsl:when>
                <xsl:otherwise>
                  <bm:Label Name="lblName" bm:Size="FillWidth" bm:Margin="4,2,4,0">
                    <bm:Label.DataBindings>
                      <bm:BindingProxy Property="Text" DataSource="!Resource.Name" DataMember="Value"/>
                    </bm:Label.DataBindings>
                  </bm:Label>
                </xsl:otherwise>
              </xsl:choose>
              <xsl:if test="$associations">
                <bm:Label Text="#string:Edit_Caption_Associations" AutoSize="true" bm:Margin="4,8,4,0"/>
              </xsl:if>
              <xsl:for-each select="$associations">
                <bm:Panel bm:Size="FillWidth" AutoSize="true" bm:Margin="0,4,0,0">
                  <bm:Panel.Controls>
                    <bm:Label AutoSize="true" bm:Margin="4,0,4,0">
                      <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
                    </bm:Label>
                    <xsl:choose>
                      <xsl:when test="$edit and (@guid = $userOwners or @guid = $departmentOwners)">
                        <ctrl:OwnerPicker Name="A_{@guid}_value" DataSource="!Resource.Owners" EditClick="OwnerPicker_Click" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
                      </xsl:when>
                      <xsl:when test="$edit and @guid = $costCenter and ../../dcs/dc[@guid = $ownershipCostCenter]">
                        <!-- The cost center with its shares: the owner picker handler calculates them again. -->
                        <bm:Picker Name="A_{@guid}_value" DataSource="!Resource.Associations[{@guid}]" EditClick="OwnerPicker_Click" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
                      </xsl:when>
                      <xsl:when test="$edit">
                        <bm:Picker Name="A_{@guid}_value" DataSource="!Resource.Associations[{@guid}]" EditClick="Picker_Click" bm:Size="FillWidth" bm:Margin="4,2,4,0"/>
                      </xsl:when>
                      <xsl:otherwise>
                        <!-- A list of the related records' names (the column is matched to the item's property by its name). -->
                        <bm:BindableListView Name="A_{@guid}_value" DataSource="!Resource.Associations[{@guid}]" Click="AssociationItem_Click" View="List" Scrollable="false" Height="40" bm:Size="FillWidth" bm:Margin="4,2,4,0">
                          <bm:BindableListView.Columns>
                            <bm:ColumnHeader Width="300"><bm:ColumnHeader.Name>Name</bm:ColumnHeader.Name></bm:ColumnHeader>
                          </bm:BindableListView.Columns>
                        </bm:BindableListView>
                      </xsl:otherwise>
                    </xsl:choose>
                  </bm:Panel.Controls>
                </bm:Panel>
              </xsl:for-each>
            </bm:TabPage.Controls>
            <xsl:call-template name="pageBindingContext"/>
          </xsl:element>
          <xsl:for-each select="dcs/dc">
            <xsl:call-template name="dataClassPage">
              <xsl:with-param name="edit" select="$edit"/>
            </xsl:call-template>
          </xsl:for-each>
        </bm:TabControl.TabPages>
      </bm:TabControl>
      <xsl:element name="swf:Button" namespace="{$swf}">
        <xsl:attribute name="Dock">Bottom</xsl:attribute>
        <xsl:choose>
          <xsl:when test="$edit">
            <xsl:attribute name="Name">mnuSave</xsl:attribute>
            <xsl:attribute name="Text">#string:Edit_MenuItem_Save</xsl:attribute>
            <xsl:attribute name="Click">Save_Click</xsl:attribute>
          </xsl:when>
          <xsl:otherwise>
            <xsl:attribute name="Name">mnuEdit</xsl:attribute>
            <xsl:attribute name="Text">#string:View_MenuItem_Edit</xsl:attribute>
            <xsl:attribute name="Click">Edit_Click</xsl:attribute>
          </xsl:otherwise>
        </xsl:choose>
      </xsl:element>
      <!-- The template menu and its home button, added last so that it docks first, above the
           tabs. -->
      <xsl:element name="swf:MenuStrip" namespace="{$swf}">
        <xsl:attribute name="Name">mnuMain</xsl:attribute>
        <xsl:attribute name="Dock">Top</xsl:attribute>
        <bm:MenuStrip.Items>
          <ab:TemplateMenu Name="mnuTemplate"/>
        </bm:MenuStrip.Items>
      </xsl:element>
    </bm:Display.Controls>
    <xsl:if test="$edit">
      <bm:Display.Components>
        <bmv:ValidatorProxy Name="txtName_ValidatorProxy" ControlToValidate="^txtName" ErrorDetailsRequested="ShowValidationErrors">
          <bmv:ValidatorProxy.Validators>
            <bmv:TypedFieldValidator ControlToValidate="^txtName" Required="true" ErrorMessage="#string:Edit_Error_ResourceNameRequired"/>
          </bmv:ValidatorProxy.Validators>
        </bmv:ValidatorProxy>
        <xsl:for-each select="dcs/dc[not(@guid = $ownershipDetails or @guid = $ownershipCostCenter)]/cs/c[not(@ctrl = 'ForeignKey' or @ctrl = 'StaticList' or @type = 'bit') and not($HideSystemNumber and ../../@guid = $identity and @sname = 'c1')]">
          <xsl:call-template name="fieldValidator"/>
        </xsl:for-each>
        <xsl:for-each select="dcs/dc[@guid = $ownershipDetails or @guid = $ownershipCostCenter]">
          <bmv:DataGridValidatorProxy Name="DC_{@guid}_c2_ValidatorProxy" ControlToValidate="^DC_{@guid}_grid" ColumnName="c2" ErrorDetailsRequested="ShowValidationErrors">
            <bmv:DataGridValidatorProxy.Validators>
              <bmv:CustomValidator ControlToValidate="^DC_{@guid}_grid" Validating="OwnershipPercentage_Validating" ErrorMessage="#string:Edit_Error_OwnershipPercentages"/>
            </bmv:DataGridValidatorProxy.Validators>
          </bmv:DataGridValidatorProxy>
        </xsl:for-each>
        <xsl:for-each select="dcs/dc">
          <bmv:ContainerValidatorProxy Name="DC_{@guid}_Validator" ContainerToValidate="^DC_{@guid}_pnlFields"/>
        </xsl:for-each>
      </bm:Display.Components>
    </xsl:if>
  </xsl:template>

  <!-- The checks of a typed-in column (the context c) as DC_<dataclass>_<column>_ValidatorProxy:
       its format and whether it is required, and for the barcode and the system number that no
       other record holds the value. -->
  <xsl:template name="fieldValidator">
    <xsl:variable name="name" select="concat('DC_', ../../@guid, '_', @sname)"/>
    <xsl:variable name="type">
      <xsl:choose>
        <xsl:when test="@type = 'int' or @type = 'bigint' or @type = 'smallint' or @type = 'tinyint'">Integer</xsl:when>
        <xsl:when test="@type = 'decimal' or @type = 'float' or @type = 'real'">Double</xsl:when>
        <xsl:when test="@type = 'money'">Currency</xsl:when>
        <xsl:when test="@type = 'datetime' or @type = 'date'">Date</xsl:when>
        <xsl:otherwise>String</xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <bmv:ValidatorProxy Name="{$name}_ValidatorProxy" ControlToValidate="^{$name}" ErrorDetailsRequested="ShowValidationErrors">
      <bmv:ValidatorProxy.Validators>
        <bmv:TypedFieldValidator ControlToValidate="^{$name}" Type="{$type}" Required="{@req = 'True'}">
          <xsl:attribute name="ErrorMessage">
            <xsl:choose>
              <xsl:when test="$type = 'Integer'">#string:BarcodeState_Error_InvalidIntegerValue</xsl:when>
              <xsl:when test="$type = 'Double'">#string:BarcodeState_Error_InvalidFloatValue</xsl:when>
              <xsl:when test="$type = 'Currency'">#string:BarcodeState_Error_InvalidCurrencyValue</xsl:when>
              <xsl:when test="$type = 'Date'">#string:BarcodeState_Error_InvalidDateTimeValue</xsl:when>
              <xsl:otherwise>#string:Error_RequiredValue</xsl:otherwise>
            </xsl:choose>
          </xsl:attribute>
        </bmv:TypedFieldValidator>
        <xsl:if test="../../@guid = $barcode and @sname = 'c1'">
          <bmv:CustomValidator ControlToValidate="^{$name}" Validating="BarcodeValidator_Validating"/>
        </xsl:if>
        <xsl:if test="../../@guid = $identity and @sname = 'c1'">
          <bmv:CustomValidator ControlToValidate="^{$name}" Validating="SystemNumberValidator_Validating"/>
        </xsl:if>
      </bmv:ValidatorProxy.Validators>
    </bmv:ValidatorProxy>
  </xsl:template>

  <!-- One tab per data class: the BindingSource over the resource's data class, a row selector
       for multi-row classes (max empty) and a panel with a label and a control per column. -->
  <xsl:template name="dataClassPage">
    <xsl:param name="edit"/>
    <xsl:variable name="prefix" select="concat('DC_', @guid, '_')"/>
    <xsl:element name="swf:TabPage" namespace="{$swf}">
      <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="name"/></xsl:call-template></xsl:attribute>
      <bm:TabPage.Tag>
        <xsl:element name="swf:BindingSource" namespace="{$swf}">
          <xsl:attribute name="bm:Name" namespace="FenriNor.Forms"><xsl:value-of select="concat($prefix, 'bs')"/></xsl:attribute>
          <xsl:attribute name="DataSource">!Resource.DataClasses[<xsl:value-of select="@guid"/>]</xsl:attribute>
          <xsl:attribute name="CurrentChanged">DataClassBindingSource_CurrentChanged</xsl:attribute>
        </xsl:element>
      </bm:TabPage.Tag>
      <bm:TabPage.Controls>
        <bm:Panel Name="{$prefix}pnlFields" Dock="Fill" AutoScroll="true">
          <bm:Panel.Controls>
            <xsl:choose>
              <xsl:when test="@guid = $ownershipDetails or @guid = $ownershipCostCenter">
                <xsl:call-template name="ownershipGrid">
                  <xsl:with-param name="edit" select="$edit"/>
                  <xsl:with-param name="prefix" select="$prefix"/>
                </xsl:call-template>
              </xsl:when>
              <xsl:otherwise>
                <xsl:for-each select="cs/c[not($HideSystemNumber and ../../@guid = $identity and @sname = 'c1')]">
                  <xsl:call-template name="field">
                    <xsl:with-param name="edit" select="$edit"/>
                    <xsl:with-param name="prefix" select="$prefix"/>
                  </xsl:call-template>
                </xsl:for-each>
              </xsl:otherwise>
            </xsl:choose>
          </bm:Panel.Controls>
        </bm:Panel>
        <xsl:if test="$edit and (@guid = $ownershipDetails or @guid = $ownershipCostCenter)">
          <bm:Panel Dock="Top" Height="28">
            <bm:Panel.Controls>
              <xsl:call-template name="button">
                <xsl:with-param name="name" select="concat($prefix, 'AddOwnerRow')"/>
                <xsl:with-param name="text" select="'+'"/>
                <xsl:with-param name="click" select="'AddOwnerRow_Click'"/>
              </xsl:call-template>
              <xsl:call-template name="button">
                <xsl:with-param name="name" select="concat($prefix, 'DeleteOwnerRow')"/>
                <xsl:with-param name="text" select="'-'"/>
                <xsl:with-param name="click" select="'DeleteOwnerRow_Click'"/>
              </xsl:call-template>
              <xsl:call-template name="button">
                <xsl:with-param name="name" select="concat($prefix, 'AutoCalculate')"/>
                <xsl:with-param name="text" select="'%'"/>
                <xsl:with-param name="click" select="'AutoCalculateOwnership_Click'"/>
              </xsl:call-template>
            </bm:Panel.Controls>
          </bm:Panel>
        </xsl:if>
        <xsl:if test="@max = '' and not(@guid = $ownershipDetails or @guid = $ownershipCostCenter)">
          <bm:Panel Dock="Top" Height="28">
            <bm:Panel.Controls>
              <xsl:element name="swf:NumericUpDown" namespace="{$swf}">
                <xsl:attribute name="Name"><xsl:value-of select="concat($prefix, 'nudRows')"/></xsl:attribute>
                <xsl:attribute name="Width">60</xsl:attribute>
                <xsl:attribute name="ValueChanged">DataClassRowSelector_ValueChanged</xsl:attribute>
                <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,4,2</xsl:attribute>
              </xsl:element>
              <xsl:if test="$edit">
                <xsl:element name="swf:Button" namespace="{$swf}">
                  <xsl:attribute name="Name"><xsl:value-of select="concat($prefix, 'AddRow')"/></xsl:attribute>
                  <xsl:attribute name="Text">+</xsl:attribute>
                  <xsl:attribute name="Width">28</xsl:attribute>
                  <xsl:attribute name="Click">AddRow_Click</xsl:attribute>
                  <xsl:attribute name="bm:Inline" namespace="FenriNor.Forms">true</xsl:attribute>
                  <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,0,2</xsl:attribute>
                </xsl:element>
                <xsl:element name="swf:Button" namespace="{$swf}">
                  <xsl:attribute name="Name"><xsl:value-of select="concat($prefix, 'DeleteRow')"/></xsl:attribute>
                  <xsl:attribute name="Text">-</xsl:attribute>
                  <xsl:attribute name="Width">28</xsl:attribute>
                  <xsl:attribute name="Click">DeleteRow_Click</xsl:attribute>
                  <xsl:attribute name="bm:Inline" namespace="FenriNor.Forms">true</xsl:attribute>
                  <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,0,2</xsl:attribute>
                </xsl:element>
              </xsl:if>
            </bm:Panel.Controls>
          </bm:Panel>
        </xsl:if>
      </bm:TabPage.Controls>
      <xsl:call-template name="pageBindingContext"/>
    </xsl:element>
  </xsl:template>

  <!-- An ownership class's rows in a grid bound to the tab's BindingSource: the owner, which
       opens its record when clicked in the view, and the percentage; in the edit screen with a
       first column that selects rows for deletion and the percentage editable. -->
  <xsl:template name="ownershipGrid">
    <xsl:param name="edit"/>
    <xsl:param name="prefix"/>
    <xsl:element name="swf:DataGridView" namespace="{$swf}">
      <xsl:attribute name="Name"><xsl:value-of select="concat($prefix, 'grid')"/></xsl:attribute>
      <xsl:attribute name="DataSource"><xsl:value-of select="concat('^', $prefix, 'bs')"/></xsl:attribute>
      <xsl:attribute name="AutoGenerateColumns">false</xsl:attribute>
      <xsl:attribute name="AllowUserToAddRows">false</xsl:attribute>
      <xsl:attribute name="AllowUserToDeleteRows">false</xsl:attribute>
      <xsl:attribute name="RowHeadersVisible">false</xsl:attribute>
      <xsl:attribute name="Height">160</xsl:attribute>
      <xsl:attribute name="bm:Size" namespace="FenriNor.Forms">FillWidth</xsl:attribute>
      <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,4,4,0</xsl:attribute>
      <xsl:choose>
        <xsl:when test="$edit">
          <xsl:attribute name="DataError">DataGridView_DataError</xsl:attribute>
        </xsl:when>
        <xsl:otherwise>
          <xsl:attribute name="ReadOnly">true</xsl:attribute>
          <xsl:attribute name="CellClick">OwnerItem_Click</xsl:attribute>
        </xsl:otherwise>
      </xsl:choose>
      <bm:DataGridView.Columns>
        <xsl:if test="$edit">
          <xsl:element name="swf:DataGridViewCheckBoxColumn" namespace="{$swf}">
            <xsl:attribute name="DataPropertyName">_</xsl:attribute>
            <xsl:attribute name="Width">24</xsl:attribute>
          </xsl:element>
        </xsl:if>
        <xsl:for-each select="cs/c[@sname = 'c1' or @sname = 'c2']">
          <xsl:element name="swf:DataGridViewTextBoxColumn" namespace="{$swf}">
            <xsl:attribute name="DataPropertyName"><xsl:value-of select="@sname"/></xsl:attribute>
            <xsl:attribute name="HeaderText"><xsl:value-of select="@label"/></xsl:attribute>
            <xsl:attribute name="ReadOnly"><xsl:value-of select="@sname = 'c1'"/></xsl:attribute>
            <xsl:attribute name="Width"><xsl:value-of select="120 + 60 * (@sname = 'c1')"/></xsl:attribute>
          </xsl:element>
        </xsl:for-each>
      </bm:DataGridView.Columns>
    </xsl:element>
  </xsl:template>

  <xsl:template name="button">
    <xsl:param name="name"/>
    <xsl:param name="text"/>
    <xsl:param name="click"/>
    <xsl:element name="swf:Button" namespace="{$swf}">
      <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
      <xsl:attribute name="Text"><xsl:value-of select="$text"/></xsl:attribute>
      <xsl:attribute name="Width">28</xsl:attribute>
      <xsl:attribute name="Click"><xsl:value-of select="$click"/></xsl:attribute>
      <xsl:attribute name="bm:Inline" namespace="FenriNor.Forms">true</xsl:attribute>
      <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,0,2</xsl:attribute>
    </xsl:element>
  </xsl:template>

  <!-- A page's own BindingContext, given after its controls: the tab control keeps a context of
       its own, and the controls of a page added below it only bind once a context is set on
       them. -->
  <xsl:template name="pageBindingContext">
    <bm:TabPage.BindingContext>
      <xsl:element name="swf:BindingContext" namespace="{$swf}"/>
    </bm:TabPage.BindingContext>
  </xsl:template>

  <!-- A column: its label, then a control bound to the column (named by its stored name sname)
       of the tab's BindingSource. -->
  <xsl:template name="field">
    <xsl:param name="edit"/>
    <xsl:param name="prefix"/>
    <xsl:variable name="name" select="concat($prefix, @sname)"/>
    <xsl:variable name="source" select="concat('^', $prefix, 'bs')"/>
    <bm:Label AutoSize="true" bm:Margin="4,4,4,0">
      <xsl:attribute name="Text"><xsl:call-template name="text"><xsl:with-param name="value" select="@label"/></xsl:call-template></xsl:attribute>
    </bm:Label>
    <xsl:choose>
      <xsl:when test="@ctrl = 'ForeignKey' and $edit">
        <bm:Picker Name="{$name}" EditClick="ForeignKeyPicker_Click" Cleared="ForeignKeyPicker_Cleared" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <bm:Picker.DataSource>
            <xsl:element name="swf:BindingSource" namespace="{$swf}">
              <xsl:attribute name="DataSource"><xsl:value-of select="$source"/></xsl:attribute>
              <xsl:attribute name="DataMember"><xsl:value-of select="@sname"/></xsl:attribute>
            </xsl:element>
          </bm:Picker.DataSource>
        </bm:Picker>
      </xsl:when>
      <xsl:when test="@ctrl = 'ForeignKey'">
        <bm:Label Name="{$name}" Click="ForeignKeyItem_Click" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <bm:Label.DataBindings>
            <bm:BindingProxy Property="Text" DataSource="{$source}" DataMember="{@sname}"/>
          </bm:Label.DataBindings>
        </bm:Label>
      </xsl:when>
      <xsl:when test="@ctrl = 'StaticList' and $edit">
        <xsl:element name="swf:ComboBox" namespace="{$swf}">
          <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
          <xsl:attribute name="DropDownStyle">DropDownList</xsl:attribute>
          <xsl:attribute name="DataSource">!Resource.DataClasses[<xsl:value-of select="../../@guid"/>].Columns[<xsl:value-of select="@sname"/>].Options</xsl:attribute>
          <xsl:attribute name="bm:Size" namespace="FenriNor.Forms">FillWidth</xsl:attribute>
          <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,4,0</xsl:attribute>
          <bm:ComboBox.DataBindings>
            <bm:BindingProxy Property="SelectedItem" DataSource="{$source}" DataMember="{@sname}" Format="StaticListBinding_Format" Parse="StaticListBinding_Parse"/>
          </bm:ComboBox.DataBindings>
        </xsl:element>
      </xsl:when>
      <xsl:when test="@type = 'bit'">
        <xsl:element name="swf:CheckBox" namespace="{$swf}">
          <xsl:attribute name="Name"><xsl:value-of select="$name"/></xsl:attribute>
          <xsl:attribute name="Enabled"><xsl:value-of select="boolean($edit)"/></xsl:attribute>
          <xsl:attribute name="bm:Margin" namespace="FenriNor.Forms">4,2,4,0</xsl:attribute>
          <bm:CheckBox.DataBindings>
            <bm:BindingProxy Property="Checked" DataSource="{$source}" DataMember="{@sname}"/>
          </bm:CheckBox.DataBindings>
        </xsl:element>
      </xsl:when>
      <xsl:when test="$edit">
        <bm:TextBox Name="{$name}" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <xsl:if test="../../@guid = $barcode and @sname = 'c1'">
            <xsl:attribute name="Validated">Barcode_Validated</xsl:attribute>
          </xsl:if>
          <xsl:if test="../../@guid = $identity and @sname = 'c1'">
            <xsl:attribute name="Validated">SystemNumber_Validated</xsl:attribute>
          </xsl:if>
          <xsl:if test="number(@size) &gt; 0">
            <xsl:attribute name="MaxLength"><xsl:value-of select="@size"/></xsl:attribute>
          </xsl:if>
          <bm:TextBox.DataBindings>
            <!-- Formatting on: a value that does not convert stays in the box for its validator. -->
            <bm:BindingProxy Property="Text" DataSource="{$source}" DataMember="{@sname}" FormattingEnabled="true"/>
          </bm:TextBox.DataBindings>
        </bm:TextBox>
      </xsl:when>
      <xsl:otherwise>
        <bm:Label Name="{$name}" bm:Size="FillWidth" bm:Margin="4,2,4,0">
          <bm:Label.DataBindings>
            <bm:BindingProxy Property="Text" DataSource="{$source}" DataMember="{@sname}">
              <xsl:if test="@ctrl = 'StaticList'">
                <xsl:attribute name="Format">StaticListBinding_Format</xsl:attribute>
              </xsl:if>
            </bm:BindingProxy>
          </bm:Label.DataBindings>
        </bm:Label>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- Text from the schema, with a leading # doubled so that the renderer does not read it as a
       resource key. -->
  <xsl:template name="text">
    <xsl:param name="value"/>
    <xsl:if test="starts-with($value, '#')">#</xsl:if>
    <xsl:value-of select="$value"/>
  </xsl:template>
</xsl:stylesheet>
